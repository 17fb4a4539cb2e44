/*
 * Code-behind for a list editor of save rules. Each button handler takes the SaveRulesComponent
 * from DataContext and changes its rules, through NewRule and RemoveRule or by moving an item
 * inside RulesView. It then refreshes the default collection view of the list's ItemsSource so the
 * ListView shows the change. The selection flows from the list into the component through
 * SelectionChanged, and the up and down handlers read it back from there. Every handler assumes
 * DataContext is a SaveRulesComponent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using WAFramework;

namespace NovaPDFComponent.SaveRulesComponentNamespace
{
    /// <summary>
    /// Interaction logic for SaveRulesListAtom.xaml
    /// </summary>
    public partial class SaveRulesListAtom : Atom
    {
        public SaveRulesListAtom()
        {
            InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            SaveRulesComponent comp = this.DataContext as SaveRulesComponent;
            int insert = 0;

            // The new rule goes just after the selection, so with index 2 selected it lands at 3.
            // An empty list, or no selection (SelectedIndex -1), gives 0.
            if (this.ItemsListView.Items != null && this.ItemsListView.Items.Count > 0)
            {
                insert = this.ItemsListView.SelectedIndex + 1;
            }

            // null is passed as the first argument here, where CopyButton_Click passes the
            // selected rule.
            comp.NewRule(null, insert);
            // Refresh rebuilds the default view over ItemsSource so the ListView shows the changed
            // collection.
            System.Windows.Data.CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();
        }
        
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            SaveRulesComponent comp = this.DataContext as SaveRulesComponent;
            int selectedIndex = comp.SelectedRuleIndexView;
            
            // Index 0 cannot move up, and -1 (no selection) also fails this test.
            if(selectedIndex>0)
            {
                // The index and the rule are read before the list changes. Removing the rule and
                // inserting it at selectedIndex - 1 moves, say, index 3 to 2, and SelectedRuleView
                // is then taken from that new slot, which holds the moved rule.
                RuleDefinition definition = comp.SelectedRuleView;
                comp.RulesView.Remove(definition);
                comp.RulesView.Insert(selectedIndex - 1, definition);

                comp.SelectedRuleIndexView = selectedIndex - 1;
                comp.SelectedRuleView = comp.RulesView[selectedIndex-1];
                comp.SaveData();
                System.Windows.Data.CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            SaveRulesComponent comp = this.DataContext as SaveRulesComponent;
            int selectedIndex = comp.SelectedRuleIndexView;
            
            // The last rule cannot move down, and -1 (no selection) is also excluded here.
            if(selectedIndex>=0 && selectedIndex<comp.RulesView.Count -1)
            {
                RuleDefinition definition = comp.SelectedRuleView;
                comp.RulesView.Remove(definition);
                // Example with 5 rules: index 1 moves to 2, while index 4 is excluded by the test
                // above.
                comp.RulesView.Insert(selectedIndex + 1, definition);

                comp.SelectedRuleIndexView = selectedIndex + 1;
                comp.SelectedRuleView = comp.RulesView[selectedIndex + 1];
                // Up and down moves are saved at once through SaveData.
                comp.SaveData();
                System.Windows.Data.CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SaveRulesComponent).RemoveRule();
            System.Windows.Data.CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            SaveRulesComponent comp = this.DataContext as SaveRulesComponent;
            // The copy goes right after the selection; with nothing selected, SelectedIndex + 1 is
            // 0, so it goes first.
            comp.NewRule(comp.SelectedRuleView, this.ItemsListView.SelectedIndex + 1);
            System.Windows.Data.CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();
        }

        /// <summary>
        /// Mirrors the ListView's SelectedItem and SelectedIndex into the component. With no
        /// selection these become null and -1, which UpButton_Click and DownButton_Click then
        /// reject.
        /// </summary>
        private void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as SaveRulesComponent).SelectedRuleView = (sender as ListView).SelectedItem as RuleDefinition;
            (this.DataContext as SaveRulesComponent).SelectedRuleIndexView = (sender as ListView).SelectedIndex;
        }

        /// <summary>
        /// Toggling a checkbox saves the component immediately.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SaveRulesComponent).SaveData();
        }
    }
}
