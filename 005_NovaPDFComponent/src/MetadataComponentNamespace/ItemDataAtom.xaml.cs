/*
 * Code-behind for an editor row for one custom metadata entry, with a key text box and a value
 * text box that each have a macro button. Each button builds its macro context menu on the first
 * click, caches it on the button, and opens it. Picking a menu item inserts that item's Tag text
 * at the caret of the matching text box. When the DataContext's GlobalValues holds both macroStart
 * and macroEnd, square brackets in the Tag are first replaced with those delimiters. Every handler
 * reads the DataContext as a MetadataComponent, and each edit ends with a call to its SaveData.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Windows.Media.Animation;
using NovaPDFUtils.NovaUtil;
using System.Windows.Input;
using System.Windows;


namespace NovaPDFComponent.MetadataComponentNamespace
{
	public  partial class ItemDataAtom 
	: WAFramework.Atom
	{
		public ItemDataAtom()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Calls SaveData on every key press, in the tunnelling preview phase that runs before the
        /// text box itself handles the key.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as MetadataComponent).SaveData();
        }

        
        /// <summary>
        /// Opens the macro menu for the key text box, and the items chosen from it go to
        /// NameMacroMenuItem_Click.
        /// </summary>
        private void NameMacroClick(object sender, RoutedEventArgs e)
        {
            MetadataComponent mc = DataContext as MetadataComponent;
            
            // The menu is built only while the button has none, so the visibility setup and the
            // Click subscriptions below run once per button. Later clicks reuse the cached menu,
            // so item handlers are not attached twice.
            if (CustomPropertyNameMacroButton.ContextMenu == null)
            {
                // The page index, page count, document title, subject, author and counter entries
                // are collapsed, and every other entry set here is shown.
                NovaPDFUtils.NovaUtil.MacroContextMenu contextMenu = new NovaPDFUtils.NovaUtil.MacroContextMenu();
                contextMenu.PageIndexVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.PageCountVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.DocumentNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.DocumentTitleVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.DocumentSubjectVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.DocumentAuthorVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.DateVisibility = System.Windows.Visibility.Visible;
                contextMenu.YearVisibility = System.Windows.Visibility.Visible;
                contextMenu.MonthVisibility = System.Windows.Visibility.Visible;
                contextMenu.DayVisibility = System.Windows.Visibility.Visible;
                contextMenu.TimeVisibility = System.Windows.Visibility.Visible;
                contextMenu.HourVisibility = System.Windows.Visibility.Visible;
                contextMenu.MinuteVisibility = System.Windows.Visibility.Visible;
                contextMenu.SecondVisibility = System.Windows.Visibility.Visible;
                contextMenu.CounterVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.WorkstationVisibility = System.Windows.Visibility.Visible;
                contextMenu.UserNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.DomainVisibility = System.Windows.Visibility.Visible;
                contextMenu.PDFFileNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.ApplicationNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.PrinterNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.ProfileNameVisibility = System.Windows.Visibility.Visible;
                 
                // Both keys must be present, and if either is missing the menu keeps its own
                // MacroStart and MacroEnd values.
                if(mc.GlobalValues != null && 
                    mc.GlobalValues.ContainsKey("macroStart") &&
                    mc.GlobalValues.ContainsKey("macroEnd"))
                {
                    contextMenu.MacroStart = mc.GlobalValues["macroStart"].ToString();
                    contextMenu.MacroEnd = mc.GlobalValues["macroEnd"].ToString();
                }

                // The menu is a resource looked up from the MacroContextMenu object, which then
                // becomes its DataContext so the visibility and delimiter properties set above can
                // drive it. FindResource throws if the key is not found.
                CustomPropertyNameMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as ContextMenu;
                CustomPropertyNameMacroButton.ContextMenu.DataContext = contextMenu;

                // Only MenuItem entries directly in Items get the handler, so other item types are
                // skipped and nested submenu items are not wired here.
                foreach (object itm in CustomPropertyNameMacroButton.ContextMenu.Items)
                {
                    if (itm is MenuItem)
                    {
                        (itm as MenuItem).Click += new RoutedEventHandler(NameMacroMenuItem_Click);
                    }
                }
            }


             // Setting PlacementTarget before IsOpen anchors the popup at the button, which lets a
             // left click open a context menu.
             if (CustomPropertyNameMacroButton.ContextMenu != null)
             {
                 // the button is the placement target of the context menu
                 CustomPropertyNameMacroButton.ContextMenu.PlacementTarget = CustomPropertyNameMacroButton;
                 // open context menu using left mouse click            
                 CustomPropertyNameMacroButton.ContextMenu.IsOpen = true;

                 // Hands the opened menu to the component after it is shown.
                 mc.OnChangedValue(CustomPropertyNameMacroButton.ContextMenu);
             }
        }

        /// <summary>
        /// Works like NameMacroClick but for the value text box, with its own cached menu on the
        /// value button and ValueMacroMenuItem_Click as the item handler.
        /// </summary>
        private void ValueMacroClick(object sender, RoutedEventArgs e)
        {
            MetadataComponent mc = DataContext as MetadataComponent;

            if (CustomPropertyValueMacroButton.ContextMenu == null)
            {
                NovaPDFUtils.NovaUtil.MacroContextMenu contextMenu = new NovaPDFUtils.NovaUtil.MacroContextMenu();
                contextMenu.PageIndexVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.PageCountVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.DocumentNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.DocumentTitleVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.DocumentSubjectVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.DocumentAuthorVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.DateVisibility = System.Windows.Visibility.Visible;
                contextMenu.YearVisibility = System.Windows.Visibility.Visible;
                contextMenu.MonthVisibility = System.Windows.Visibility.Visible;
                contextMenu.DayVisibility = System.Windows.Visibility.Visible;
                contextMenu.TimeVisibility = System.Windows.Visibility.Visible;
                contextMenu.HourVisibility = System.Windows.Visibility.Visible;
                contextMenu.MinuteVisibility = System.Windows.Visibility.Visible;
                contextMenu.SecondVisibility = System.Windows.Visibility.Visible;
                contextMenu.CounterVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.WorkstationVisibility = System.Windows.Visibility.Visible;
                contextMenu.UserNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.DomainVisibility = System.Windows.Visibility.Visible;
                contextMenu.PDFFileNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.ApplicationNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.PrinterNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.ProfileNameVisibility = System.Windows.Visibility.Visible;

                if (mc.GlobalValues != null &&
                    mc.GlobalValues.ContainsKey("macroStart") &&
                    mc.GlobalValues.ContainsKey("macroEnd"))
                {
                    contextMenu.MacroStart = mc.GlobalValues["macroStart"].ToString();
                    contextMenu.MacroEnd = mc.GlobalValues["macroEnd"].ToString();
                }

                CustomPropertyValueMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as ContextMenu;
                CustomPropertyValueMacroButton.ContextMenu.DataContext = contextMenu;

                foreach (object itm in CustomPropertyValueMacroButton.ContextMenu.Items)
                {
                    if (itm is MenuItem)
                    {
                        (itm as MenuItem).Click += new RoutedEventHandler(ValueMacroMenuItem_Click);
                    }
                }
            }


            if (CustomPropertyValueMacroButton.ContextMenu != null)
            {
                // the button is the placement target of the context menu
                CustomPropertyValueMacroButton.ContextMenu.PlacementTarget = CustomPropertyValueMacroButton;
                // open context menu using left mouse click            
                CustomPropertyValueMacroButton.ContextMenu.IsOpen = true;

                mc.OnChangedValue(CustomPropertyValueMacroButton.ContextMenu);
            }
        }


        /// <summary>
        /// Inserts the chosen macro into KeyTextBox at the caret. Each item's Tag must be set,
        /// since it is read without a null check.
        /// </summary>
        private void NameMacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                string value = mi.Tag.ToString();

                MetadataComponent mc = DataContext as MetadataComponent;
                if (mc.GlobalValues != null &&
                    mc.GlobalValues.ContainsKey("macroStart") &&
                    mc.GlobalValues.ContainsKey("macroEnd"))
                {
                    // Replace swaps every bracket in the text, not just the outer pair. Example:
                    // with macroStart '%' and macroEnd '%', a Tag of '[X]' becomes '%X%'.
                    value = value.Replace("[", mc.GlobalValues["macroStart"].ToString());
                    value = value.Replace("]", mc.GlobalValues["macroEnd"].ToString());
                }
               
                // Example: KeyTextBox holds 'abcdef' with the caret at 3. Inserting '%X%' gives
                // 'abc%X%def', and the caret is set to 3 + 3 = 6, just after the macro.
                int caretIndex = this.KeyTextBox.CaretIndex;
                this.KeyTextBox.Text = this.KeyTextBox.Text.Insert(caretIndex, value);
                // Pushes the new text to the bound source now instead of waiting for the binding's
                // update trigger, so SaveData below sees it. This needs Text to have a binding,
                // because otherwise GetBindingExpression returns null.
                this.KeyTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // Assigning Text moves the caret, so it is put back after the inserted text.
                this.KeyTextBox.CaretIndex = caretIndex + value.Length;

                mc.SaveData();
            }
        }

        /// <summary>
        /// Mirrors NameMacroMenuItem_Click but writes into ValueTextBox, with the same bracket
        /// replacement, insertion, source update and caret placement.
        /// </summary>
        private void ValueMacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                string value = mi.Tag.ToString();

                MetadataComponent mc = DataContext as MetadataComponent;
                if (mc.GlobalValues != null &&
                    mc.GlobalValues.ContainsKey("macroStart") &&
                    mc.GlobalValues.ContainsKey("macroEnd"))
                {
                    value = value.Replace("[", mc.GlobalValues["macroStart"].ToString());
                    value = value.Replace("]", mc.GlobalValues["macroEnd"].ToString());
                }
               
                int caretIndex = this.ValueTextBox.CaretIndex;
                this.ValueTextBox.Text = this.ValueTextBox.Text.Insert(caretIndex, value);
                this.ValueTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                this.ValueTextBox.CaretIndex = caretIndex + value.Length;

                mc.SaveData();
            }
        }
	}
}
