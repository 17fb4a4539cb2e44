/*
 * Lets the user keep a list of extra attachment paths, stored as one newline-separated string in
 * the bound EmailOutlookComponent's OtherFilesView. The add handler opens a file picker and
 * appends the chosen path to that string. When the list is not empty, the picker starts in the
 * folder of the last listed path if that file exists, and otherwise in the user's Personal folder.
 * The clear handler empties the string. Both handlers do nothing when no DataContext is set.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using NovaPDFComponent;
using WAFramework;
using Microsoft.Win32;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    /// <summary>
    /// Interaction logic for AttachOtherFilesAtom.xaml
    /// </summary>
    public partial class AttachOtherFilesAtom : Atom
    {
        public AttachOtherFilesAtom()
        {
            InitializeComponent();
        }

        #region CUSTOM CODE

        private void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.DefaultExt = "*.*";
            fileDialog.Filter = "All documents (*.*)|*.*";
            if (this.DataContext != null)
            {
                EmailOutlookComponent smtpComponent = this.DataContext as EmailOutlookComponent;
                if (smtpComponent.OtherFilesView != null && smtpComponent.OtherFilesView.Length > 0)
                {
                    try
                    {
                        // Entries are split on '\n' only, so the last element is the path added
                        // most recently; e.g. "C:\a\x.pdf\nC:\b\y.txt" yields InitialDirectory
                        // "C:\b".
                        String[] attachedFiles = smtpComponent.OtherFilesView.Split(new Char[] { '\n' });
                        if (File.Exists(attachedFiles[attachedFiles.Length - 1]))
                        {
                            // LastIndexOf finds the final backslash and Substring keeps everything
                            // before it, which drops the file name and its trailing separator.
                            fileDialog.InitialDirectory = attachedFiles[attachedFiles.Length - 1].Substring(0, (attachedFiles[attachedFiles.Length - 1].LastIndexOf("\\")));
                        }
                        else
                            fileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                     }
                     catch
                     {
                         // Any exception while splitting or cutting the path lands here, for
                         // example Substring receiving -1 when the path has no backslash, and the
                         // picker falls back to the Personal folder.
                         fileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                     }
                  }
                if (fileDialog.ShowDialog() == true)
                {
                    String selectedFile = fileDialog.FileName;
                    // The separator is added only when text already exists, so the first file gets
                    // no leading newline and the entries never end with an empty element.
                    if (!string.IsNullOrEmpty(smtpComponent.OtherFilesView))
                        smtpComponent.OtherFilesView = smtpComponent.OtherFilesView + "\n";
                    smtpComponent.OtherFilesView = smtpComponent.OtherFilesView + selectedFile;
                }
            }
        }

        /// <summary>
        /// Clears every attachment at once by setting the bound string to empty; no DataContext
        /// means nothing happens.
        /// </summary>
        private void DeleteAllFilesButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
                (this.DataContext as EmailOutlookComponent).OtherFilesView = "";

        }


        #endregion
    }
}
