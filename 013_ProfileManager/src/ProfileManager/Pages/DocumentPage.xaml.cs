/*
 * Code-behind for the document page. Hide looks up a StackPanel by name, collapses the
 * SecondGroupHeader element and calls ApplyRestrictions(null) on each NovaWork found inside that
 * panel's StackPanel children.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace ProfileManager.Pages
{
    /// <summary>
    ///     Interaction logic for DocumentPage.xaml
    /// </summary>
    public partial class DocumentPage : NovaWork
    {
        public DocumentPage()
        {
            InitializeComponent();
        }

        public void Hide(string groupName)
        {
            StackPanel panel;
            // A null groupName falls back to the panel named by _localPanelName.
            if (groupName != null)
                panel = FindName(groupName) as StackPanel;
            else
                panel = FindName(_localPanelName) as StackPanel;
            // If no StackPanel has that name, nothing changes, not even the header.
            if (panel != null)
            {
                GroupHeader gr = FindName("SecondGroupHeader") as GroupHeader;
                if (gr != null)
                    gr.Visibility = Visibility.Collapsed;

                foreach (UIElement element in panel.Children)
                {
                    // Only StackPanel children are searched, one level deep; NovaWork items nested
                    // further are not reached.
                    if (element as FrameworkElement is StackPanel)
                    {
                        foreach (UIElement item in (element as FrameworkElement as StackPanel).Children)
                        {
                            if (item as FrameworkElement is NovaWork)
                            {
                                (item as NovaWork).ApplyRestrictions(null);
                            }
                        }
                    }
                }
            }
        }
    }
}
