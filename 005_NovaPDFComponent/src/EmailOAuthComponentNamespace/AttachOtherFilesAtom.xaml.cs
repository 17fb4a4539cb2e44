/*
 * Lets the user build a newline-separated list of extra files to attach, kept in the bound
 * EmailOAuthComponent's OtherFilesView. One button appends a path picked in a file dialog and the
 * other empties the list. The dialog opens in the folder of the last listed file when that file
 * still exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFUtils.NovaUtil;
using WC = System.Windows.Controls;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    public partial class AttachOtherFilesAtom : Atom 
    {
        public AttachOtherFilesAtom()
        {
            InitializeComponent();
        }

        private void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = "*.*"; // Default file extension
            dlg.Filter = "All documents (*.*)|*.*";

            Object dataContext = this.DataContext;
            if (dataContext != null)
            {
                EmailOAuthComponent component = dataContext as EmailOAuthComponent;
                
                // An initial folder is chosen only when the list has entries; with an empty list
                // the dialog keeps its own default. For "C:\a\x.pdf\nC:\b\y.txt" the last entry is
                // "C:\b\y.txt", so if it exists the dialog starts in "C:\b".
                if (component.OtherFilesView != null && component.OtherFilesView.Length > 0)
                {
                    try
                    {
                        string[] values = component.OtherFilesView.Split('\n');

                        if (System.IO.File.Exists(values[values.Length - 1]))
                        {
                            dlg.InitialDirectory = values[values.Length - 1].Substring(0, values[values.Length - 1].LastIndexOf("\\"));
                        }
                        else
                        {
                            dlg.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        }
                    }
                    catch
                    {
                        // Any failure while reading the last entry falls back to the user's
                        // Documents folder, the same as a file that no longer exists.
                        dlg.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                }

                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    string filename = dlg.FileName;

                    // Entries are joined by "\n", so the separator goes in only before the second
                    // and later paths and the list never starts with a blank line.
                    if (!string.IsNullOrEmpty(component.OtherFilesView))
                    {
                        component.OtherFilesView = component.OtherFilesView + "\n";
                    }

                    component.OtherFilesView = component.OtherFilesView + filename;
                }
            }
        }

        private void DeleteAllFilesButton_Click(object sender, RoutedEventArgs e)
        {
            Object dataContext = this.DataContext;
            if (dataContext != null)
            {
                EmailOAuthComponent component = dataContext as EmailOAuthComponent;
                // Clearing the bound property empties the whole list at once; there is no per-file
                // removal here.
                component.OtherFilesView = "";
            }
        }
    }
}
