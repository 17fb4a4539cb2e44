/*
 * Adds and clears extra email attachments kept in the bound EmailSmtpComponent's OtherFilesView, a
 * single string holding one file path per line. The add handler opens a file dialog and appends
 * the chosen path on a new line; the clear handler empties the string. The dialog starts in the
 * folder of the last listed file when that file still exists, and otherwise in the user's Personal
 * (Documents) folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using Microsoft.Win32;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Interaction logic for AttachOtherFilesAtom.xaml
    /// </summary>
    public partial class AttachOtherFilesAtom : Atom
    {
        public AttachOtherFilesAtom() : base()
        {
            InitializeComponent();
        }

        private void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = "*.*";
            dlg.Filter = "All documents (*.*)|*.*";
            if (this.DataContext != null)
            {
                EmailSmtpComponent component = this.DataContext as EmailSmtpComponent;
                if ((component.OtherFilesView != null) && (component.OtherFilesView.Length > 0))
                {
                    try
                    {
                        // Only the last line is used to pick the starting folder: for
                        // "C:\a\x.pdf\nC:\b\y.doc" the dialog opens in "C:\b". Any exception while
                        // splitting or cutting the path falls back to the Personal folder.
                        string[] files = component.OtherFilesView.Split('\n');
                        if (System.IO.File.Exists(files[files.Length - 1]))
                        {
                            dlg.InitialDirectory = files[files.Length - 1].Substring(0, files[files.Length - 1].LastIndexOf("\\"));
                        }
                        else
                        {
                            dlg.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        }
                    }
                    catch
                    {
                        dlg.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                }
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    string filePath = dlg.FileName;

                    // The separator is added only when the list already has content, so "" becomes
                    // "path" and "a" becomes "a\nb", with no leading or trailing newline.
                    if (!string.IsNullOrEmpty(component.OtherFilesView))
                    {
                        component.OtherFilesView = component.OtherFilesView + "\n";
                    }
                    component.OtherFilesView = component.OtherFilesView + filePath; 
                }

            }
        }

        private void DeleteAllFilesButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                (this.DataContext as EmailSmtpComponent).OtherFilesView = "";
            }
        }
    }
}
