using System;
using System.Windows;
using Microsoft.Win32;
using WAFramework;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    /// <summary>
    /// Interaction logic for AttachOtherFilesAtom.xaml; OtherFilesView holds one path a line.
    /// </summary>
    public partial class AttachOtherFilesAtom : Atom
    {
        public AttachOtherFilesAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens a file picker in the folder of the last listed file (when it still exists) and adds
        /// the chosen path as a new line.
        /// </summary>
        private void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            EmailMapiComponent component = DataContext as EmailMapiComponent;
            if (component == null)
            {
                return;
            }
            OpenFileDialog dlg = new OpenFileDialog() { DefaultExt = "*.*", Filter = "All documents (*.*)|*.*" };
            string files = component.OtherFilesView ?? "";
            string last = files.Substring(files.LastIndexOf('\n') + 1);
            dlg.InitialDirectory = (last.Length > 0 && System.IO.File.Exists(last)) ? System.IO.Path.GetDirectoryName(last) : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (dlg.ShowDialog() == true)
            {
                component.OtherFilesView = files.Length > 0 ? files + "\n" + dlg.FileName : dlg.FileName;
            }
        }

        /// <summary>
        /// Clears the whole list; no single entry can be removed.
        /// </summary>
        private void DeleteAllFilesButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                (DataContext as EmailMapiComponent).OtherFilesView = "";
            }
        }
    }
}
