/*
 * Backs the message body text box with a macro picker and keeps the body's binding current. The
 * first click on the macro button builds and caches a MacroContextMenu that shows every macro
 * except page index, page count and counter. It takes its delimiters from the bound
 * EmailOutlookComponent's GlobalValues when both are present, and each menu item is wired to
 * insert its text at the caret. Each text change is pushed to the binding source at once. The
 * caret is moved to the end of the text on the first change, and again whenever outside code calls
 * SetInitialCursorPositionForNameTextBox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using NovaPDFComponent;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    /// <summary>
    /// Interaction logic for BodyAtom.xaml
    /// </summary>
    public partial class BodyAtom : Atom
    {
        public BodyAtom()
        {
            InitializeComponent();
        }

        #region CUSTOM CODE
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // Built only on the first click and cached on the button, so later clicks reuse the
            // same menu and its settings.
            if (MAPIContentMacroButton.ContextMenu == null)
            {
                MacroContextMenu bodyMacroContext = new MacroContextMenu();
                bodyMacroContext.PageIndexVisibility = Visibility.Hidden;
                bodyMacroContext.PageCountVisibility = Visibility.Hidden;


                bodyMacroContext.DocumentNameVisibility = Visibility.Visible;
                bodyMacroContext.DocumentTitleVisibility = Visibility.Visible;
                bodyMacroContext.DocumentSubjectVisibility = Visibility.Visible;
                bodyMacroContext.DocumentAuthorVisibility = Visibility.Visible;

                bodyMacroContext.DateVisibility = Visibility.Visible;
                bodyMacroContext.YearVisibility = Visibility.Visible;
                bodyMacroContext.MonthVisibility = Visibility.Visible;
                bodyMacroContext.DayVisibility = Visibility.Visible;

                bodyMacroContext.TimeVisibility = Visibility.Visible;
                bodyMacroContext.HourVisibility = Visibility.Visible;
                bodyMacroContext.MinuteVisibility = Visibility.Visible;
                bodyMacroContext.SecondVisibility = Visibility.Visible;

                bodyMacroContext.CounterVisibility = Visibility.Hidden;

                bodyMacroContext.WorkstationVisibility = Visibility.Visible;
                bodyMacroContext.UserNameVisibility = Visibility.Visible;
                bodyMacroContext.DomainVisibility = Visibility.Visible;
                bodyMacroContext.PDFFileNameVisibility = Visibility.Visible;
                bodyMacroContext.ApplicationNameVisibility = Visibility.Visible;
                bodyMacroContext.PrinterNameVisibility = Visibility.Visible;
                bodyMacroContext.ProfileNameVisibility = Visibility.Visible;


                // Both "macroStart" and "macroEnd" must be present for the delimiters to be
                // copied; otherwise MacroStart and MacroEnd are left untouched.
                if ((this.DataContext as EmailOutlookComponent).GlobalValues != null && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    bodyMacroContext.MacroStart = (this.DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString();
                    bodyMacroContext.MacroEnd = (this.DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString();
                }

                // The shared menu resource is fetched through the configured instance and bound to
                // it as DataContext; only MenuItem children then receive the insert handler, once
                // each.
                MAPIContentMacroButton.ContextMenu = bodyMacroContext.FindResource("macroContextMenu") as ContextMenu;
                MAPIContentMacroButton.ContextMenu.DataContext = bodyMacroContext;
                foreach (UIElement item in MAPIContentMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
            }
            // On every click the menu is anchored to the button, opened, and passed to the
            // component's OnChangedValue.
            if (MAPIContentMacroButton.ContextMenu != null)
            {
                MAPIContentMacroButton.ContextMenu.PlacementTarget = MAPIContentMacroButton;
                MAPIContentMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailOutlookComponent).OnChangedValue(MAPIContentMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // Square brackets in the item's Tag are replaced by the configured delimiters,
                // e.g. "[X]" with "%" and "%" becomes "%X%".
                String sendedValue = menuItem.Tag.ToString();
                if ((this.DataContext as EmailOutlookComponent).GlobalValues != null && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    sendedValue = sendedValue.Replace("[", (this.DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString());
                    sendedValue = sendedValue.Replace("]", (this.DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString());
                }
                // Insertion uses the caret saved before Text is reset; e.g. caret 0 in "Hi" with
                // "%X%" gives "%X%Hi" and a caret of 3. UpdateSource pushes the new text to the
                // bound property immediately.
                int positionInTextBox = BodyBox.CaretIndex;
                BodyBox.Text = BodyBox.Text.Insert(positionInTextBox, sendedValue);
                BodyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                BodyBox.CaretIndex = positionInTextBox + sendedValue.Length;
            }
        }

        /// <summary>
        /// Becomes true after the first text change, so the caret jumps to the end only once and
        /// later typing keeps the caret where the user put it.
        /// </summary>
        private bool _isCursorPositionForNameTextBoxInitialized = false;
        /// <summary>
        /// Writes every change of BodyBox to its binding source right away instead of waiting for
        /// the binding's own update trigger.
        /// </summary>
        private void NameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            BodyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            if (!_isCursorPositionForNameTextBoxInitialized) 
            {
                BodyBox.CaretIndex = BodyBox.Text.Length;
                _isCursorPositionForNameTextBoxInitialized = true;
            }
        }

        /// <summary>
        /// Moves the caret to the end of the body text on demand and does not read or change the
        /// one-time flag.
        /// </summary>
        public void SetInitialCursorPositionForNameTextBox()
        {
            BodyBox.CaretIndex = BodyBox.Text.Length;
        }

        #endregion
    }
}
