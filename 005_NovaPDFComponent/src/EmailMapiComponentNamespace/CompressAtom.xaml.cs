/*
 * Handles the extension combo box losing keyboard focus. The typed text is matched against the
 * extension list of the EmailMapiComponent held in the DataContext and that entry is selected; if
 * no entry matches, the text is appended as a new entry and selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NovaPDFUtils;
using System.Xml.Serialization;
using System.Net.Mime;


namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    /// <summary>
    /// Interaction logic for CompressAtom.xaml
    /// </summary>
    public partial class CompressAtom : WAFramework.Atom
    {
        public CompressAtom()
        {
            InitializeComponent();           
        }

        private void ExtensionComboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                var iocomp = this.DataContext as EmailMapiComponent;
                // Null or empty text leaves the current selection unchanged.
                if (iocomp.ExtensionTextView != null && iocomp.ExtensionTextView.Length > 0)
                {
                    bool found = false;
                    foreach (var itemc in iocomp.ExtensionListView)
                    {
                        // Names are compared exactly, case included, and the first match wins.
                        if (itemc.Name == iocomp.ExtensionTextView)
                        {
                            found = true;
                            iocomp.ExtensionView = itemc;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // The new index equals the current count. For example, 3 items give index
                        // 3, so the entry lands at the end and is read back by that index.
                        int idx = iocomp.ExtensionListView.Count;
                        iocomp.ExtensionListView.Add(new NovaUtil.ComboData(idx, iocomp.ExtensionTextView));
                        iocomp.ExtensionView = iocomp.ExtensionListView[idx];
                        iocomp.ExtensionTextView = iocomp.ExtensionListView[idx].Name;
                    }
                }
            }
        }
        
     }
}
