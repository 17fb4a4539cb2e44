/*
 * Code-behind for an atom whose data context is an EmailOAuthComponent. When its extension combo
 * box loses keyboard focus, the typed text is matched by exact name against the component's
 * extension list. A match is selected; otherwise a new entry is appended and selected, so the list
 * grows by one item for each distinct extension typed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    /// <summary>
    /// Interaction logic for CompressAtom.xaml
    /// </summary>
    public partial class CompressAtom : WAFramework.Atom
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CompressAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wired from the XAML. Focus leaving the box turns free text into a selectable list entry.
        /// Null or empty text changes nothing.
        /// </summary>
        void ExtensionComboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (DataContext != null)
            {
                EmailOAuthComponent component = DataContext as EmailOAuthComponent;
                if (component.ExtensionTextView != null && component.ExtensionTextView.Length > 0)
                {
                    bool RecordFound = false;
                    foreach (NovaPDFUtils.NovaUtil.ComboData item in component.ExtensionListView)
                    {
                        if (item.Name == component.ExtensionTextView)
                        {
                            RecordFound = true;
                            component.ExtensionView = item;
                            break;
                        }
                    }

                    if (!RecordFound)
                    {
                        // The new item's index is the count before adding, so it equals its
                        // position. For example, with only "txt" at 0, typing "log" adds item 1
                        // and selects it.
                        int index = component.ExtensionListView.Count;
                        component.ExtensionListView.Add(new NovaPDFUtils.NovaUtil.ComboData(index, component.ExtensionTextView));
                        component.ExtensionView = component.ExtensionListView[index];
                        component.ExtensionTextView = component.ExtensionListView[index].Name;
                    }
                }
            }
        }
    }
}
