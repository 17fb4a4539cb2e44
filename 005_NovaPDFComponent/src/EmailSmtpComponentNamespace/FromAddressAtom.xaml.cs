/*
 * Code-behind for a sender-address input widget, where a button opens a menu of macros and picking
 * one inserts that macro's text into the address box at the caret. MacroClick builds the menu on
 * the first click, caches it on the button and wires each menu item to MacroMenuItem_Click. Both
 * methods read the same macro start and end delimiters from the DataContext's GlobalValues, so the
 * inserted text matches the configured delimiters. The DataContext is expected to be an
 * EmailSmtpComponent.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
	/// <summary>
	/// FromAddressAtom is a custom widget for the email component user interface.
	/// <para>
	/// All the required entries must follow this rule: [PRODUCT_FIELD_CODE]
	/// </para>
	/// </summary>
	public partial class FromAddressAtom : Atom
	{
		/// <summary>
        /// Constructor
        /// </summary>
		public FromAddressAtom()
            : base()
        {
			InitializeComponent();
		}

		/// <summary>
		/// MacroClick. Pops the macro menu 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void MacroClick(object sender, RoutedEventArgs e)
		{
			// The menu is built only while the button has none; later clicks reuse the cached
			// ContextMenu, so item handlers are attached just once.
			if (SMTPFromMacroButton.ContextMenu == null)
			{
                // Of the listed entries, only workstation, user name, domain, printer name and
                // profile name are shown; document, date, time, counter, file name and application
                // entries are hidden.
                MacroContextMenu macroContextMenu = new MacroContextMenu();
                macroContextMenu.PageIndexVisibility = Visibility.Collapsed;
                macroContextMenu.PageCountVisibility = Visibility.Collapsed;
                macroContextMenu.DocumentNameVisibility = Visibility.Collapsed;
                macroContextMenu.DocumentTitleVisibility = Visibility.Collapsed;
                macroContextMenu.DocumentSubjectVisibility = Visibility.Collapsed;
                macroContextMenu.DocumentAuthorVisibility = Visibility.Collapsed;
                macroContextMenu.DateVisibility = Visibility.Collapsed;
                macroContextMenu.YearVisibility = Visibility.Collapsed;
                macroContextMenu.MonthVisibility = Visibility.Collapsed;
                macroContextMenu.DayVisibility = Visibility.Collapsed;
                macroContextMenu.TimeVisibility = Visibility.Collapsed;
                macroContextMenu.HourVisibility = Visibility.Collapsed;
                macroContextMenu.MinuteVisibility = Visibility.Collapsed;
                macroContextMenu.SecondVisibility = Visibility.Collapsed;
                macroContextMenu.CounterVisibility = Visibility.Collapsed;
                macroContextMenu.WorkstationVisibility = Visibility.Visible;
                macroContextMenu.UserNameVisibility = Visibility.Visible;
                macroContextMenu.DomainVisibility = Visibility.Visible;
                macroContextMenu.PDFFileNameVisibility = Visibility.Collapsed;
                macroContextMenu.ApplicationNameVisibility = Visibility.Collapsed;
                macroContextMenu.PrinterNameVisibility = Visibility.Visible;
                macroContextMenu.ProfileNameVisibility = Visibility.Visible;
				
                EmailSmtpComponent emailSmpFormAddress = DataContext as EmailSmtpComponent;
                // Custom delimiters are passed to the menu only when both keys exist; otherwise
                // the menu keeps its own values.
                if(emailSmpFormAddress.GlobalValues != null && emailSmpFormAddress.GlobalValues.ContainsKey("macroStart") && emailSmpFormAddress.GlobalValues.ContainsKey("macroEnd"))
                {
                    macroContextMenu.MacroStart = emailSmpFormAddress.GlobalValues["macroStart"].ToString();
                    macroContextMenu.MacroEnd = emailSmpFormAddress.GlobalValues["macroEnd"].ToString();
                }
                
				// The actual menu is the MacroContextMenu's resource named "macroContextMenu", and
				// that instance becomes its DataContext so the visibility and delimiter properties
				// above can reach it.
				SMTPFromMacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as ContextMenu;
				SMTPFromMacroButton.ContextMenu.DataContext = macroContextMenu;

				foreach (var item in SMTPFromMacroButton.ContextMenu.Items)
				{
					// Only MenuItem entries get the handler; any other items in the menu are
					// skipped.
					if (item is MenuItem)
						(item as MenuItem).Click += MacroMenuItem_Click;
				}
			}
   
            // The menu is anchored to the button and opened on every click, and the component is
            // told about the opened menu through OnChangedValue.
            if (SMTPFromMacroButton.ContextMenu != null)
            {
                SMTPFromMacroButton.ContextMenu.PlacementTarget = SMTPFromMacroButton;
                SMTPFromMacroButton.ContextMenu.IsOpen = true;
                (DataContext as EmailSmtpComponent).OnChangedValue(SMTPFromMacroButton.ContextMenu);
            }
        }

		/// <summary>
		/// MacroMenuItem_Click. Insert the macro in the edit text after the cursor position
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void MacroMenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem selectedItem = sender as MenuItem;
			if (selectedItem != null)
			{
				// The Tag holds the macro text written with square brackets.
				string valueToAdd = selectedItem.Tag.ToString();
                EmailSmtpComponent emailSmpFormAddress = DataContext as EmailSmtpComponent;
                if (emailSmpFormAddress.GlobalValues != null && emailSmpFormAddress.GlobalValues.ContainsKey("macroStart") && emailSmpFormAddress.GlobalValues.ContainsKey("macroEnd"))
                {
                    // The brackets are swapped for the configured delimiters, e.g. with start "{"
                    // and end "}" the tag "[X]" becomes "{X}".
                    valueToAdd = valueToAdd.Replace("[", emailSmpFormAddress.GlobalValues["macroStart"].ToString());
                    valueToAdd = valueToAdd.Replace("]", emailSmpFormAddress.GlobalValues["macroEnd"].ToString());
                }
				// Insertion happens at the caret: text "ab" with caret 1 and value "[U]" gives
				// "a[U]b".
				int cursorPosition = FromAddressBox.CaretIndex;
				FromAddressBox.Text = FromAddressBox.Text.Insert(cursorPosition, valueToAdd);
			
				// Pushes the new text to the bound property right away, without waiting for the
				// box's own update trigger.
				FromAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

				// Places the caret after the inserted text, at 4 in the example above.
				FromAddressBox.CaretIndex = cursorPosition + valueToAdd.Length;
			}
		}
	}

}
