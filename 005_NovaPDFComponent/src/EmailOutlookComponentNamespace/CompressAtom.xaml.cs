/*
 * When the extension combo box loses keyboard focus, the typed ExtensionTextView is matched
 * against ExtensionListView of the EmailOutlookComponent in DataContext. A match selects the
 * existing item; otherwise the text is appended as a new item, selected, and written back as the
 * text.
 */
using WAFramework;

using System.Windows.Input;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    /// <summary>
    /// Interaction logic for CompressAtom.xaml
    /// </summary>
    
    public partial class CompressAtom : Atom
    {
        public CompressAtom()
        {
            InitializeComponent();
        }
        
        private void ExtensionComboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                EmailOutlookComponent component = this.DataContext as EmailOutlookComponent;

                // Null or empty text changes nothing. Matching uses exact, case-sensitive
                // equality, so "TXT" does not select "txt".
                if (component.ExtensionTextView != null && component.ExtensionTextView.Length > 0)
                {
                    bool found = false;

                    foreach (NovaPDFUtils.NovaUtil.ComboData item in component.ExtensionListView)
                    {
                        if (item.Name == component.ExtensionTextView)
                        {
                            found = true;
                            component.ExtensionView = item;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // The new item's Index is the list count. With only "txt" at 0, typing
                        // "log" adds Index 1 at position 1.
                        int indexOfNewString = component.ExtensionListView.Count;

                        component.ExtensionListView.Add(new NovaPDFUtils.NovaUtil.ComboData(indexOfNewString, component.ExtensionTextView));
                        component.ExtensionView = component.ExtensionListView[indexOfNewString];
                        component.ExtensionTextView = component.ExtensionListView[indexOfNewString].Name;
                    }
                }
            } 
        }
    }
}
