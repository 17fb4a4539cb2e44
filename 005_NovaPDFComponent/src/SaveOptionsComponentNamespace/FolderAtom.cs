/*
 * Lets the user set a save folder in an editable combo box, either by browsing or by inserting
 * macro tokens at the caret. Browsing seeds a WinForms folder dialog from the data context's
 * selected folder type. A chosen folder is written to the box, to the context's SelectedFolderView
 * and to the box's bound Text source. The macro button builds its context menu once and reuses it
 * on later clicks. Every handler expects DataContext to be a SaveOptionsComponent, and the caret
 * code needs the combo box template to be applied.
 */
using NovaPDFUtils.NovaUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for FolderAtom.xaml
    /// </summary>
    public partial class FolderAtom : Atom
    {
        public FolderAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chooses the dialog's starting folder. Only CustomFolder uses the typed text. The other
        /// handled folder types, a null DataContext and any exception all start in the Personal
        /// folder. A folder type outside the four cases leaves SelectedPath unset.
        /// </summary>
        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            try
            {
                if (DataContext != null)
                {
                    // If DataContext is not a SaveOptionsComponent, the cast yields null and the
                    // switch throws. The outer catch then falls back to Personal.
                    switch ((DataContext as SaveOptionsComponent).SelectedFolderTypeView)
                    {
                        case (int)FolderTypes.CurrentFolder:
                            {
                                folderDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                break;
                            }
                        case (int)FolderTypes.LastFolder:
                            {
                                folderDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                break;
                            }
                        case (int)FolderTypes.CustomFolder:
                            {
                                try
                                {
                                    // A null Text skips this block, so SelectedPath stays unset
                                    // for this case.
                                    if (FolderBox.Text != null)
                                    {
                                        // Environment variables are expanded before macros, for
                                        // example "%TEMP%\Out" becomes the temp folder plus
                                        // "\Out". Macro expansion then uses oemID, isServer and
                                        // filesPath from GlobalValues. A failing lookup or
                                        // expansion is caught below.
                                        string path = Environment.ExpandEnvironmentVariables(FolderBox.Text);
                                        path = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(path,
                                            (DataContext as SaveOptionsComponent).GlobalValues["oemID"].ToString(),
                                            Convert.ToBoolean((DataContext as SaveOptionsComponent).GlobalValues["isServer"]),
                                            (DataContext as SaveOptionsComponent).GlobalValues["filesPath"].ToString());
                                        // Only an existing directory seeds the dialog, so a path
                                        // whose macros expand to a folder not yet created starts
                                        // in Personal.
                                        if (path != string.Empty && System.IO.Directory.Exists(path))
                                        {
                                            folderDialog.SelectedPath = path;
                                        }
                                        else
                                        {
                                            folderDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                        }
                                    }
                                }
                                catch
                                {
                                    folderDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                }
                                break;
                            }
                        case (int)FolderTypes.DocumentsFolder:
                            {
                                folderDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                break;
                            }
                    }
                }
                else
                {
                    folderDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }
            catch
            {
                folderDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // On Cancel, nothing in the box or the context is changed.
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.FolderBox.Text = folderDialog.SelectedPath;
                (DataContext as SaveOptionsComponent).SelectedFolderView = folderDialog.SelectedPath;
                // Pushes the new text to the bound source now, instead of waiting for the
                // binding's own update trigger.
                FolderBox.GetBindingExpression(ComboBox.TextProperty).UpdateSource();
            }


        }

        /// <summary>
        /// Builds the macro menu only while the button has no context menu. Later clicks reuse it,
        /// so visibilities, delimiters and item handlers are set up once.
        /// </summary>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            if (SaveFolderMacroButton.ContextMenu == null)
            {
                MacroContextMenu macroMenu = new MacroContextMenu();
                // Hides the page, title, subject, author and PDF file name macros. Keeps document
                // name, date, time, counter, user, machine, application, printer and profile
                // macros.
                macroMenu.PageIndexVisibility = System.Windows.Visibility.Collapsed;
                macroMenu.PageCountVisibility = System.Windows.Visibility.Collapsed;
                macroMenu.DocumentNameVisibility = System.Windows.Visibility.Visible;
                macroMenu.DocumentTitleVisibility = System.Windows.Visibility.Collapsed;
                macroMenu.DocumentSubjectVisibility = System.Windows.Visibility.Collapsed;
                macroMenu.DocumentAuthorVisibility = System.Windows.Visibility.Collapsed;
                macroMenu.DateVisibility = System.Windows.Visibility.Visible;
                macroMenu.YearVisibility = System.Windows.Visibility.Visible;
                macroMenu.MonthVisibility = System.Windows.Visibility.Visible;
                macroMenu.DayVisibility = System.Windows.Visibility.Visible;
                macroMenu.TimeVisibility = System.Windows.Visibility.Visible;
                macroMenu.HourVisibility = System.Windows.Visibility.Visible;
                macroMenu.MinuteVisibility = System.Windows.Visibility.Visible;
                macroMenu.SecondVisibility = System.Windows.Visibility.Visible;
                macroMenu.CounterVisibility = System.Windows.Visibility.Visible;
                macroMenu.WorkstationVisibility = System.Windows.Visibility.Visible;
                macroMenu.UserNameVisibility = System.Windows.Visibility.Visible;
                macroMenu.DomainVisibility = System.Windows.Visibility.Visible;
                macroMenu.PDFFileNameVisibility = System.Windows.Visibility.Collapsed;
                macroMenu.ApplicationNameVisibility = System.Windows.Visibility.Visible;
                macroMenu.PrinterNameVisibility = System.Windows.Visibility.Visible;
                macroMenu.ProfileNameVisibility = System.Windows.Visibility.Visible;
                // Custom delimiters are applied only when both keys exist. Otherwise the menu
                // keeps its own defaults.
                if ((DataContext as SaveOptionsComponent).GlobalValues != null
                    && (DataContext as SaveOptionsComponent).GlobalValues.ContainsKey("macroStart")
                    && (DataContext as SaveOptionsComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    macroMenu.MacroStart = (DataContext as SaveOptionsComponent).GlobalValues["macroStart"].ToString();
                    macroMenu.MacroEnd = (DataContext as SaveOptionsComponent).GlobalValues["macroEnd"].ToString();
                }

                // The menu comes from macroMenu's resources and gets macroMenu as its DataContext,
                // so its items can bind to the visibility and delimiter properties set above.
                SaveFolderMacroButton.ContextMenu = (macroMenu.FindResource("macroContextMenu") as ContextMenu);
                SaveFolderMacroButton.ContextMenu.DataContext = macroMenu;
                // Handlers are attached only during this one-time build, so each item click
                // inserts its macro once.
                foreach (var item in SaveFolderMacroButton.ContextMenu.Items)
                {
                    if(item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }
            // Checked again because the resource lookup and cast can yield null.
            if (SaveFolderMacroButton.ContextMenu != null)
            {
                // Anchors the popup to the button before opening it. The context is then told
                // about the menu through OnChangedValue.
                SaveFolderMacroButton.ContextMenu.PlacementTarget = SaveFolderMacroButton;
                SaveFolderMacroButton.ContextMenu.IsOpen = true;
                (DataContext as SaveOptionsComponent).OnChangedValue(SaveFolderMacroButton.ContextMenu);
            }
        }

        /// <summary>
        /// Inserts the clicked item's macro, read from its Tag, at the caret of the folder box.
        /// </summary>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            if (m != null)
            {
                string mMacro = m.Tag.ToString();
                if ((DataContext as SaveOptionsComponent).GlobalValues != null
                    && (DataContext as SaveOptionsComponent).GlobalValues.ContainsKey("macroStart")
                    && (DataContext as SaveOptionsComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    // Every "[" and "]" in the tag is replaced, not only the outer pair. With
                    // delimiters "{" and "}", "[X]" becomes "{X}".
                    mMacro = mMacro.Replace("[", (DataContext as SaveOptionsComponent).GlobalValues["macroStart"].ToString());
                    mMacro = mMacro.Replace("]", (DataContext as SaveOptionsComponent).GlobalValues["macroEnd"].ToString());
                }
                // PART_EditableTextBox is the combo box's inner text box. The caret is read from
                // it because the combo box itself has no caret index.
                TextBox t = this.FolderBox.Template.FindName("PART_EditableTextBox", this.FolderBox) as TextBox;
                int currentCaretIndex = t.CaretIndex;
                // For text "C:\Out" with the caret at 3, a 6-character macro is inserted after
                // "C:\", and the caret moves to 9.
                this.FolderBox.Text = this.FolderBox.Text.Insert(currentCaretIndex, mMacro);
                this.FolderBox.GetBindingExpression(ComboBox.TextProperty).UpdateSource();
                // The caret is set after the text change and source update, so it lands right
                // after the inserted macro.
                t.CaretIndex = currentCaretIndex + mMacro.Length;
            }
        }

        /// <summary>
        /// Moves the caret to the end of the folder text. The template must already be applied, or
        /// the inner text box lookup yields null.
        /// </summary>
        public void SetInitialCursorPositionForFolderTextBox()
        {
            TextBox t = this.FolderBox.Template.FindName("PART_EditableTextBox", this.FolderBox) as TextBox;
            t.CaretIndex = this.FolderBox.Text.Length;
        }
    }
}
