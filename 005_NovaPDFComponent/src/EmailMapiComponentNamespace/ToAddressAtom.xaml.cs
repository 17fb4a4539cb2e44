/*
 * Gives the To address box a macro button. The first click builds a context menu that shows only
 * the workstation, user name, domain, printer name and profile name macros, and attaches it to the
 * button. Later clicks reopen that same menu. Choosing an item inserts its macro text at the
 * caret, using the configured macro delimiters when GlobalValues provides them, and pushes the new
 * text to the binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
	/// <summary>
	/// Interaction logic for ToAddressAtom.xaml
	/// </summary>
	public partial class ToAddressAtom : Atom
	{
		public ToAddressAtom()
		{
			InitializeComponent();
		}

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built once and then kept on the button. Later clicks skip this block, so
            // its item handlers are attached only once.
            if (MAPIToMacroButton.ContextMenu == null)
            {
                // create the context menu
                MacroContextMenu macroContextMenu = new MacroContextMenu()
                {
                    PageIndexVisibility = Visibility.Collapsed,
                    PageCountVisibility = Visibility.Collapsed,
                    DocumentNameVisibility = Visibility.Collapsed,
                    DocumentTitleVisibility = Visibility.Collapsed,
                    DocumentSubjectVisibility = Visibility.Collapsed,
                    DocumentAuthorVisibility = Visibility.Collapsed,
                    DateVisibility = Visibility.Collapsed,
                    YearVisibility = Visibility.Collapsed,
                    MonthVisibility = Visibility.Collapsed,
                    DayVisibility = Visibility.Collapsed,
                    TimeVisibility = Visibility.Collapsed,
                    HourVisibility = Visibility.Collapsed,
                    MinuteVisibility = Visibility.Collapsed,
                    SecondVisibility = Visibility.Collapsed,
                    CounterVisibility = Visibility.Collapsed,
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,
                    PDFFileNameVisibility = Visibility.Collapsed,
                    ApplicationNameVisibility = Visibility.Collapsed,
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };

                // Custom delimiters are used only when both "macroStart" and "macroEnd" exist.
                // Otherwise the menu keeps its own defaults.
                if ((DataContext as EmailMapiComponent).GlobalValues != null && (DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    macroContextMenu.MacroStart = (DataContext as EmailMapiComponent).GlobalValues["macroStart"].ToString();
                    macroContextMenu.MacroEnd = (DataContext as EmailMapiComponent).GlobalValues["macroEnd"].ToString();
                }

                // The menu is looked up as a resource of the MacroContextMenu, which then becomes
                // its DataContext so the visibility settings above apply to its items.
                MAPIToMacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as ContextMenu;
                MAPIToMacroButton.ContextMenu.DataContext = macroContextMenu;

                foreach (var item in MAPIToMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            // Also covers the case where the resource lookup returned nothing that is a
            // ContextMenu. In that case no menu opens.
            if (MAPIToMacroButton.ContextMenu != null)
            {
                MAPIToMacroButton.ContextMenu.PlacementTarget = MAPIToMacroButton;
                MAPIToMacroButton.ContextMenu.IsOpen = true;
                (DataContext as EmailMapiComponent).OnChangedValue(MAPIToMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem source = sender as MenuItem;
            if (source != null)
            {
                // The Tag holds the macro text with square brackets. When both delimiters are
                // configured, each bracket is replaced; for example, "[A]" with "{" and "}"
                // becomes "{A}".
                string insertedText = source.Tag.ToString();
                if ((DataContext as EmailMapiComponent).GlobalValues != null && (DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    insertedText = insertedText.Replace("[", (DataContext as EmailMapiComponent).GlobalValues["macroStart"].ToString());
                    insertedText = insertedText.Replace("]", (DataContext as EmailMapiComponent).GlobalValues["macroEnd"].ToString());
                }

                // The text is inserted at the caret rather than appended, so text on either side
                // of the caret stays where it is.
                int offset = ToAddressBox.CaretIndex;
                ToAddressBox.Text = ToAddressBox.Text.Insert(offset, insertedText);
                // Writes the new text to the bound property straight away instead of waiting for
                // the binding's own update trigger.
                ToAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // Places the caret after the inserted macro. For example, caret 3 plus a
                // 6-character insert puts it at 9.
                ToAddressBox.CaretIndex = offset + insertedText.Length;
            }
        }
	}
}
