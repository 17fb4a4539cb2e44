/*
 * Code-behind for the email body editor. A macro button opens a lazily built MacroContextMenu with
 * document name, title, subject and author entries, date and time parts, workstation, user,
 * domain, PDF file name, application, printer and profile entries. A chosen item is inserted at
 * BodyBox's caret using the component's macro delimiters. A text-changed handler writes BodyBox's
 * text to the bound EmailOAuthComponent on each change and moves the caret to the end once;
 * SetInitialCursorPositionForNameTextBox does the same move on request.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WAFramework;
using NovaPDFUtils.NovaUtil;
using WC = System.Windows.Controls;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    public partial class BodyAtom : Atom
    {      
        /// <summary>
        /// Becomes true after the first text change has moved the caret to the end, so later
        /// changes leave the caret where the user put it.
        /// </summary>
        private bool _isCursorPositionForNameTextBoxInitialized;

        public BodyAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // Built on the first click only and then cached on the button; unlike the address
            // fields, the body menu also lists document, date, time, PDF file name and application
            // macros, while page index, page count and counter stay hidden.
            if (OAuthContentMacroButton.ContextMenu == null)
            {
                MacroContextMenu contextMenu = new MacroContextMenu();
                contextMenu.PageIndexVisibility = Visibility.Collapsed;
                contextMenu.PageCountVisibility = Visibility.Collapsed;
                contextMenu.DocumentNameVisibility = Visibility.Visible;
                contextMenu.DocumentTitleVisibility = Visibility.Visible;
                contextMenu.DocumentSubjectVisibility = Visibility.Visible;
                contextMenu.DocumentAuthorVisibility = Visibility.Visible;
                contextMenu.DateVisibility = Visibility.Visible;
                contextMenu.YearVisibility = Visibility.Visible;
                contextMenu.MonthVisibility = Visibility.Visible;
                contextMenu.DayVisibility = Visibility.Visible;
                contextMenu.TimeVisibility = Visibility.Visible;
                contextMenu.HourVisibility = Visibility.Visible;
                contextMenu.MinuteVisibility = Visibility.Visible;
                contextMenu.SecondVisibility = Visibility.Visible;
                contextMenu.CounterVisibility = Visibility.Collapsed;
                contextMenu.WorkstationVisibility = Visibility.Visible;
                contextMenu.UserNameVisibility = Visibility.Visible;
                contextMenu.DomainVisibility = Visibility.Visible;
                contextMenu.PDFFileNameVisibility = Visibility.Visible;
                contextMenu.ApplicationNameVisibility = Visibility.Visible;
                contextMenu.PrinterNameVisibility = Visibility.Visible;
                contextMenu.ProfileNameVisibility = Visibility.Visible;

                // Custom delimiters are applied only when GlobalValues has both macroStart and
                // macroEnd.
                if (((DataContext as EmailOAuthComponent).GlobalValues != null) && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroStart") && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroEnd"))
                {
                    contextMenu.MacroStart = (((DataContext as EmailOAuthComponent).GlobalValues)["macroStart"]).ToString();
                    contextMenu.MacroEnd = (((DataContext as EmailOAuthComponent).GlobalValues)["macroEnd"]).ToString();
                }

                // The menu is looked up in the MacroContextMenu's resources and given that object
                // as its DataContext, so it carries the choices made above.
                OAuthContentMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as ContextMenu;
                OAuthContentMacroButton.ContextMenu.DataContext = contextMenu;

                foreach (var item in OAuthContentMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            if (OAuthContentMacroButton.ContextMenu != null)
            {
                // Each click reopens the menu beside the button and passes it to the component's
                // OnChangedValue.
                OAuthContentMacroButton.ContextMenu.PlacementTarget = OAuthContentMacroButton;
                OAuthContentMacroButton.ContextMenu.IsOpen = true;
                (DataContext as EmailOAuthComponent).OnChangedValue(OAuthContentMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                string textToInsert = menuItem.Tag.ToString();

                if (((DataContext as EmailOAuthComponent).GlobalValues != null) && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroStart") && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroEnd"))
                {
                    // Brackets in the tag become the configured delimiters; with "<" and ">" a tag
                    // "[x]" turns into "<x>".
                    textToInsert = textToInsert.Replace("[", (((DataContext as EmailOAuthComponent).GlobalValues)["macroStart"]).ToString());
                    textToInsert = textToInsert.Replace("]", (((DataContext as EmailOAuthComponent).GlobalValues)["macroEnd"]).ToString());
                }

                // Inserting at the caret lets a macro go mid-sentence; a caret at 12 and an
                // 8-character macro leave the caret at 20.
                int i = BodyBox.CaretIndex;
                BodyBox.Text = BodyBox.Text.Insert(i, textToInsert);
                // Pushing the binding here makes the component see the inserted macro straight
                // away.
                BodyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // reset the caret index
                BodyBox.CaretIndex = i + textToInsert.Length;
            }
        }

        #region Cursor positions

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change is written to the source at once, so the component tracks the body
            // while the user types.
            BodyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (!_isCursorPositionForNameTextBoxInitialized)
            {
                // Only the first change moves the caret to the end; with 25 characters present the
                // caret goes to 25.
                BodyBox.CaretIndex = BodyBox.Text.Length;

                _isCursorPositionForNameTextBoxInitialized = true;
            }
        }

        public void SetInitialCursorPositionForNameTextBox()
        {
            // Unlike the handler above, this moves the caret on every call and neither reads nor
            // sets the flag.
            BodyBox.CaretIndex = BodyBox.Text.Length;
        }

        #endregion
    }
}
