/*
 * Raises a bubbling ExpandButtonClick routed event that carries whether the expand toggle is
 * checked, so an enclosing element can expand or collapse its group.
 */
using System.Windows;

namespace WAFramework
{
    /// <summary>Line under a group with a button that expands or collapses the group.</summary>
    public partial class SeparatorAtom : Atom
    {
        public static readonly RoutedEvent ExpandButtonClickEvent =
            EventManager.RegisterRoutedEvent("ExpandButtonClick", RoutingStrategy.Bubble, typeof(ExpandClickEventHandler), typeof(SeparatorAtom));

        public event ExpandClickEventHandler ExpandButtonClick
        {
            add { AddHandler(ExpandButtonClickEvent, value); }
            remove { RemoveHandler(ExpandButtonClickEvent, value); }
        }

        public SeparatorAtom()
        {
            InitializeComponent();
        }

        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool. Comparing it with true passes false both for unchecked
            // and for indeterminate.
            RaiseEvent(new ExpandClickEventArgs(ExpandButtonClickEvent, ExpandButton.IsChecked == true));
        }
    }
}
