using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Interaction logic for CompressAtom.xaml
    /// </summary>
    ///
    using WAFramework;

    public partial class CompressAtom : Atom
    {
        public CompressAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method is called when the extension combo box loses focus.
        /// It add the current extension to the combo box extension list.
        /// </summary>
        /// <param name="sender">The sender that triggered the event.</param>
        /// <param name="e">The event's values.</param>
        private void ExtensionComboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A null or non-EmailSmtpComponent context leaves nothing to update; a context of
            // another type would throw below.
            if (DataContext != null)
            {
                EmailSmtpComponent properties = DataContext as EmailSmtpComponent;
                // An empty or null extension text is ignored and the current selection is kept.
                if (properties.ExtensionTextView != null && properties.ExtensionTextView.Length > 0)
                {
                    bool extensionfound = false;
                    // The match is an exact, case-sensitive compare against existing names, so
                    // "PDF" and "pdf" count as different entries.
                    foreach (NovaPDFUtils.NovaUtil.ComboData data in properties.ExtensionListView)
                    {
                        if (data.Name == properties.ExtensionTextView)
                        {
                            extensionfound = true;
                            properties.ExtensionView = data;
                            break;
                        }
                    }
                    if (!extensionfound)
                    {
                        // The new id is the current count, which assumes ids run 0..Count-1 so the
                        // entry at index id is the one just added.
                        int id = properties.ExtensionListView.Count;
                        properties.ExtensionListView.Add(new NovaPDFUtils.NovaUtil.ComboData(id, properties.ExtensionTextView));
                        properties.ExtensionView = properties.ExtensionListView[id];
                        // The text is reassigned from the stored entry so the edit box and the
                        // selected item hold the same string.
                        properties.ExtensionTextView = properties.ExtensionListView[id].Name;
                    }
                }
            }
        }
    }
}
