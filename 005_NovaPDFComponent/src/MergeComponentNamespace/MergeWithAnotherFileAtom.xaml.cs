/*
 * Code-behind for a text box holding the path of the file to merge with, together with a macro
 * button and a browse button. MacroClick builds the macro context menu on first use and wires its
 * MenuItems to MacroMenuItem_Click. That handler inserts the item's tag at the caret, after
 * swapping the bracket delimiters for macroStart and macroEnd from GlobalValues. Text changes,
 * inserted tags and browsed paths are each pushed to the binding source at once.
 * BrowseButton_Click expands environment variables and macros in the current text to seed an
 * OpenFileDialog, and falls back to the Personal folder when the path cannot be resolved.
 * DataContext is expected to be a MergeComponent throughout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.MergeComponentNamespace
{
    /// <summary>
    /// Interaction logic for MergeWithAnotherFileAtom.xaml
    /// </summary>
    public partial class MergeWithAnotherFileAtom : WAFramework.Atom
    {

        /// <summary>
        /// Set by the first TextChanged event; after that, text changes no longer move the caret to
        /// the end.
        /// </summary>
        bool _isCursorPositionForFileTextBoxInitialized = false;
        
        public MergeWithAnotherFileAtom()
        {
            InitializeComponent();
        }
        
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built only on the first click and later clicks reuse it, so the
            // visibility choices and delimiters below are fixed at that point.
            if (MergeFileMacroButton.ContextMenu == null)
            {
                MacroContextMenu menu = new MacroContextMenu();

                menu.PageIndexVisibility = Visibility.Hidden;
                menu.PageCountVisibility = Visibility.Hidden;
                menu.DocumentNameVisibility = Visibility.Visible;
                menu.DocumentTitleVisibility = Visibility.Hidden;
                menu.DocumentSubjectVisibility = Visibility.Hidden;
                menu.DocumentAuthorVisibility = Visibility.Hidden;
                menu.DateVisibility = Visibility.Visible;
                menu.YearVisibility = Visibility.Visible;
                menu.MonthVisibility = Visibility.Visible;
                menu.DayVisibility = Visibility.Visible;
                menu.TimeVisibility = Visibility.Visible;
                menu.HourVisibility = Visibility.Visible;
                menu.MinuteVisibility = Visibility.Visible;
                menu.SecondVisibility = Visibility.Visible;
                menu.CounterVisibility = Visibility.Hidden;
                menu.WorkstationVisibility = Visibility.Visible;
                menu.UserNameVisibility = Visibility.Visible;
                menu.DomainVisibility = Visibility.Visible;
                menu.PDFFileNameVisibility = Visibility.Hidden;
                menu.ApplicationNameVisibility = Visibility.Visible;
                menu.PrinterNameVisibility = Visibility.Visible;
                menu.ProfileNameVisibility = Visibility.Visible;

                // The delimiters are copied only when GlobalValues exists and holds both
                // macroStart and macroEnd.
                if ((DataContext as MergeComponent).GlobalValues != null)
                    if (((DataContext as MergeComponent).GlobalValues).ContainsKey("macroStart") && ((DataContext as MergeComponent).GlobalValues).ContainsKey("macroEnd"))
                    {
                        menu.MacroStart = (DataContext as MergeComponent).GlobalValues["macroStart"].ToString();
                        menu.MacroEnd = (DataContext as MergeComponent).GlobalValues["macroEnd"].ToString();
                    }

                MergeFileMacroButton.ContextMenu = (menu.FindResource("macroContextMenu") as ContextMenu);
                MergeFileMacroButton.ContextMenu.DataContext = menu;


                // Handlers are attached inside the null check, so each MenuItem gets exactly one
                // Click subscription; other element types in Items are skipped.
                foreach (UIElement item in MergeFileMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
            }
            
            if (MergeFileMacroButton.ContextMenu != null)
            {
                // Every click, including the first, opens the menu anchored to the button and
                // passes the menu to the MergeComponent through OnChangedValue.
                MergeFileMacroButton.ContextMenu.PlacementTarget = MergeFileMacroButton;
                MergeFileMacroButton.ContextMenu.IsOpen = true;
                (DataContext as MergeComponent).OnChangedValue(MergeFileMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (sender as MenuItem);
            if (item != null)
            {
                // Tag must be set on every MenuItem; a null Tag throws here.
                string tag = item.Tag.ToString();

				// Replace swaps every [ and ], not only the outer pair. With both delimiters set
				// to %, a tag [X] becomes %X%.
				if ((DataContext as MergeComponent).GlobalValues != null) 

                    if ((DataContext as MergeComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as MergeComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        tag = tag.Replace("[", (DataContext as MergeComponent).GlobalValues["macroStart"].ToString());
                        tag = tag.Replace("]", (DataContext as MergeComponent).GlobalValues["macroEnd"].ToString());
                    }

                // Worked example: with text ab, caret 1 and tag %X%, the result is a%X%b, and the
                // caret moves to 1 + 3 = 4, just after the inserted tag.
                int idx = MergeFileTextBox.CaretIndex;

                MergeFileTextBox.Text = MergeFileTextBox.Text.Insert(idx, tag);

                // TextBox.Text bindings update their source on LostFocus by default, so the source
                // is pushed here to take the insertion right away.
                MergeFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                MergeFileTextBox.CaretIndex = idx + tag.Length;
            }
        }

        private void FileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit, whether typed or set in code, reaches the binding source at once instead
            // of waiting for focus to leave.
            MergeFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            // Only the first change moves the caret to the end; later edits keep the caret where
            // the user put it.
            if (!_isCursorPositionForFileTextBoxInitialized)
            {
                MergeFileTextBox.CaretIndex = MergeFileTextBox.Text.Length;
                _isCursorPositionForFileTextBoxInitialized = true;
            }
        }

        /// <summary>
        /// Lets a caller put the caret at the end at any time; it does not touch the first-change
        /// flag.
        /// </summary>
        public void SetInitialCursorPositionForFileTextBox()
        {
            MergeFileTextBox.CaretIndex = MergeFileTextBox.Text.Length;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            try
            {
                // Without a DataContext there are no GlobalValues to expand macros with, so the
                // dialog opens in the Personal folder.
                if (this.DataContext != null)
                {
                    try
                    {
                        if (MergeFileTextBox.Text != null)
                        {
                            // Environment variables are expanded before macros. ExpandMacro gets
                            // oemID, isServer and filesPath from GlobalValues, and a missing key
                            // or a failed conversion lands in the catch below.
                            string fileName = Environment.ExpandEnvironmentVariables(MergeFileTextBox.Text);
                            
                            fileName = MacroTemplates.ExpandMacro(fileName,
                               (this.DataContext as MergeComponent).GlobalValues["oemID"].ToString(),
                               Convert.ToBoolean((this.DataContext as MergeComponent).GlobalValues["isServer"]),
                               (this.DataContext as MergeComponent).GlobalValues["filesPath"].ToString());

                            // A path that expands to an empty string falls back to the Personal
                            // folder.
                            if (fileName != string.Empty)
                            {
                                // Example: C:\Docs\a.pdf has its last backslash at index 7, which
                                // gives folder C:\Docs and file name a.pdf (13 - 7 - 1 = 5
                                // characters). An idx of 0 or -1 means there is no usable folder
                                // part, so the text is treated as a bare name.
                                int idx = fileName.LastIndexOf("\\");
                                if (idx > 0)
                                {
                                    // A path with a folder is used only if the file exists;
                                    // otherwise the dialog opens in the Personal folder with no
                                    // file name.
                                    if (File.Exists(fileName))
                                    {
                                        ofd.InitialDirectory = fileName.Substring(0, idx);
                                        ofd.FileName = fileName.Substring(idx + 1, fileName.Length - idx - 1);
                                    }
                                    else {

                                        ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                        ofd.FileName = string.Empty;
                                    }
                                }
                                else
                                {
                                    // A bare name is looked up in the default files folder, which
                                    // is expanded with the same three GlobalValues entries.
                                    string filesFolder = MacroTemplates.ExpandMacro(MacroTemplates.DefaultFiles,
                                  (this.DataContext as MergeComponent).GlobalValues["oemID"].ToString(),
                                  Convert.ToBoolean((this.DataContext as MergeComponent).GlobalValues["isServer"]),
                                  (this.DataContext as MergeComponent).GlobalValues["filesPath"].ToString());
                                    
                                    if (File.Exists(filesFolder + @"\" + fileName))
                                    {
                                        ofd.InitialDirectory = filesFolder;
                                        ofd.FileName = fileName;
                                    }
                                    else
                                    {
                                        ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                        ofd.FileName = string.Empty;
                                    }
                                }
                            }
                            else {
                                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                ofd.FileName = string.Empty;
                            }
                        }
                    }
                    catch
                    {
                        // Any failure while resolving the path opens the dialog in the Personal
                        // folder with no file name.
                        ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        ofd.FileName = string.Empty;
                    }
                }
                else
                {
                    ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    ofd.FileName = string.Empty;
                }
            }
            catch
            {
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                ofd.FileName = string.Empty;
            }

            // Only an OK result replaces the text; cancelling leaves the path as it was.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                MergeFileTextBox.Text = ofd.FileName;
                MergeFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource(); 
            }
        }
        
    }
}
