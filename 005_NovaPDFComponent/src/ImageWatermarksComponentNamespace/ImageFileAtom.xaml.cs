/*
 * A WPF control for choosing a watermark image file. Browse opens a file dialog, seeded from the
 * current text after expanding environment variables and macros. Leaving the box can connect to a
 * remote share with the entered credentials and then reload data. A macro button opens a menu,
 * built once, whose items insert macro text at the caret. Every handler reads its settings from
 * the DataContext as ImageWatermarksComponent, mainly the GlobalValues keys oemID, isServer,
 * filesPath, macroStart and macroEnd. Each programmatic text change is pushed to the binding
 * source at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using Microsoft.Win32;

using WAFramework;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using NovaPDFUtils.PInvokeNetworking;
using NovaPDFUtils.AutoCompletion;

namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    /// <summary>
    /// Interaction logic for ImageFileAtom.xaml
    /// </summary>
    public partial class ImageFileAtom : Atom
    {
        /// <summary>
        /// Set on each PreviewKeyDown and cleared by the next TextChanged. A TextChanged with no
        /// key press before it, such as the text set by Browse or by a macro insert, is marked
        /// handled instead.
        /// </summary>
        private bool suggestAutocompletion;

        public ImageFileAtom()
        {
            InitializeComponent();
        }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            StringBuilder fileTypes = new StringBuilder(1024);

            // Entries are description|pattern pairs joined by '|', and patterns within one entry
            // are separated by ';'. The first pair, covering every listed extension, is the filter
            // the dialog selects first.
            fileTypes.Append("All supported image formats|*.bmp;*.dds;*.gif;*.ico;*.jpg;*.jif;*.jpeg;*.jpe;*.pbm;*.pcx;*.png;*.ppm;*.psd;*.tga;*.targa;*.tif;*.tiff;*.xbm");
            fileTypes.Append("|Windows or OS/2 Bitmap File (*.bmp)|*.bmp");
            fileTypes.Append("|DirectDraw Surface (*.dds)|*.dds");
            fileTypes.Append("|Graphics Interchange Format (*.gif)|*.gif");
            fileTypes.Append("|Windows Icon (*.ico)|*.ico");
            fileTypes.Append("|Independent JPEG Group (*.jpg, *.jif, *.jpeg, *.jpe)|*.jpg;*.jif;*.jpeg;*.jpe");
            fileTypes.Append("|Portable Bitmap (Binary) (*.pbm)|*.pbm");
            fileTypes.Append("|Zsoft Paintbrush PCX Bitmap Format (*.pcx)|*.pcx");
            fileTypes.Append("|Portable Network Graphics (*.png)|*.png");
            fileTypes.Append("|Portable Pixelmap (Binary) (*.ppm)|*.ppm");
            fileTypes.Append("|Adobe Photoshop (*.psd)|*.psd");
            fileTypes.Append("|Truevision Targa Files (*.tga, *.targa)|*.tga;*.targa");
            fileTypes.Append("|Tagged Image File Format (*.tif, *.tiff)|*.tif;*.tiff");
            fileTypes.Append("|X11 Bitmap Format (*.xbm)|*.xbm");
            fileTypes.Append("|All Files (*.*)|*.*");

            dialog.DefaultExt = ".bmp";
            dialog.Filter = fileTypes.ToString();

            string validDirectory;
            int dirIndex;
            try
            {
                // A missing GlobalValues key, a DataContext that is not an
                // ImageWatermarksComponent, or any other exception in this block falls to the
                // catch. The catch opens the dialog in the Personal folder with no file name.
                if ((FileNameBox as TextBox).Text != null)
                {
                    // Environment variables are expanded before the macros, so a macro result is
                    // not itself scanned for %VAR% patterns.
                    validDirectory = Environment.ExpandEnvironmentVariables((FileNameBox as TextBox).Text);
                    validDirectory = (MacroTemplates.ExpandMacro(validDirectory, (this.DataContext as ImageWatermarksComponent).GlobalValues["oemID"].ToString(), Convert.ToBoolean((this.DataContext as ImageWatermarksComponent).GlobalValues["isServer"]), (this.DataContext as ImageWatermarksComponent).GlobalValues["filesPath"].ToString()));
                    if (validDirectory != String.Empty)
                    {
                        // Example: "C:\img\logo.png" gives dirIndex 6, so the directory is
                        // "C:\img" and the name is "logo.png". With no backslash (-1) or one only
                        // at position 0, the else branch treats the text as a name under the
                        // default files folder.
                        dirIndex = validDirectory.LastIndexOf('\\');
                        if (dirIndex > 0)
                        {
                            if (System.IO.File.Exists(validDirectory))
                            {
                                // The directory part is passed through ExpandMacro a second time
                                // before it becomes the starting folder. The file-name part is the
                                // text after the last backslash.
                                dialog.InitialDirectory = MacroTemplates.ExpandMacro(validDirectory.Substring(0, dirIndex), (this.DataContext as ImageWatermarksComponent).GlobalValues["oemID"].ToString(), Convert.ToBoolean((this.DataContext as ImageWatermarksComponent).GlobalValues["isServer"]), (this.DataContext as ImageWatermarksComponent).GlobalValues["filesPath"].ToString());
                                dialog.FileName = validDirectory.Substring(dirIndex + 1, validDirectory.Length - dirIndex - 1);
                            }
                            else
                            {
                                // The path names no existing file, so the dialog starts in the
                                // Personal folder with an empty name rather than at a missing
                                // location.
                                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                dialog.FileName = String.Empty;
                            }
                        }
                        else
                        {
                            // A bare name is looked up under MacroTemplates.DefaultFiles, expanded
                            // with the same three GlobalValues. The dialog is seeded from there
                            // only if the file exists.
                            string filesPath = MacroTemplates.ExpandMacro(MacroTemplates.DefaultFiles, (this.DataContext as ImageWatermarksComponent).GlobalValues["oemID"].ToString(), Convert.ToBoolean((this.DataContext as ImageWatermarksComponent).GlobalValues["isServer"]), (this.DataContext as ImageWatermarksComponent).GlobalValues["filesPath"].ToString());
                            if (System.IO.File.Exists(filesPath + "\\" + validDirectory))
                            {
                                dialog.InitialDirectory = filesPath;
                                dialog.FileName = validDirectory;
                            }
                            else
                            {
                                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                dialog.FileName = String.Empty;
                            }
                        }
                    }
                    else
                    {
                        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        dialog.FileName = String.Empty;
                    }
                }
            }
            catch
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.FileName = String.Empty;
            }

            // ShowDialog returns a nullable bool, and only true means the user accepted a file. On
            // cancel the box is left unchanged.
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                (FileNameBox as TextBox).Text = dialog.FileName;
                // Pushes the chosen path to the bound source right away instead of waiting for the
                // binding's own update trigger.
                FileNameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        private void FileNameBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs only when the location selector is at index 1 and the path, user name and
            // password are all non-empty.
            if (LocationComboBox.SelectedIndex == 1 && (FileNameBox as TextBox).Text != null && (FileNameBox as TextBox).Text.Length > 0 && UserNameBox.Text != null && UserNameBox.Text.Length > 0 && PasswordBox.Password != null && PasswordBox.Password.Length > 0)
            {
                // Example: "\\server\share\pic.png" gives the share "\\server\share", which is
                // connected with the entered credentials before LoadData refreshes the component.
                int index = (FileNameBox as TextBox).Text.LastIndexOf('\\');
                if (index > 0)
                {
                    PinvokeWindowsNetworking.connectToRemote((FileNameBox as TextBox).Text.Substring(0, index), UserNameBox.Text, PasswordBox.Password);
                    (this.DataContext as ImageWatermarksComponent).LoadData();
                }
            }
        }

        private void FileNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the flag on each TextChanged means only one change per key press passes
            // unhandled.
            if (!suggestAutocompletion)
            {
                e.Handled = true;
                return;
            }
            suggestAutocompletion = false;
        }

        private void FileNameBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            suggestAutocompletion = true;
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            ImageWatermarksComponent component = (this.DataContext as ImageWatermarksComponent);
            // The menu is built on the first click and kept on the button's ContextMenu property.
            // Later clicks skip the build and only reopen it.
            if (ImageWTMFileMacroButton.ContextMenu == null)
            {
                MacroContextMenu contextMenu = new MacroContextMenu();

                // Hides page index and count, title, subject, author, counter and PDF file name.
                // Keeps document name, date and time parts, machine and user details, application,
                // printer and profile.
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
                contextMenu.PDFFileNameVisibility = System.Windows.Visibility.Collapsed;
                contextMenu.ApplicationNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.PrinterNameVisibility = System.Windows.Visibility.Visible;
                contextMenu.ProfileNameVisibility = System.Windows.Visibility.Visible;

                // Custom delimiters are used only when both keys exist. Otherwise the
                // MacroContextMenu keeps its own MacroStart and MacroEnd.
                if (component.GlobalValues != null && component.GlobalValues.ContainsKey("macroStart") && component.GlobalValues.ContainsKey("macroEnd"))
                {
                    contextMenu.MacroStart = component.GlobalValues["macroStart"].ToString();
                    contextMenu.MacroEnd = component.GlobalValues["macroEnd"].ToString();
                }

                // The ContextMenu comes from MacroContextMenu's resources. Its DataContext is then
                // set to that MacroContextMenu, so the visibility and delimiter values set above
                // reach it.
                ImageWTMFileMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as System.Windows.Controls.ContextMenu;
                ImageWTMFileMacroButton.ContextMenu.DataContext = contextMenu;

                // Handlers are attached only while the menu is built, so each MenuItem gets
                // exactly one Click handler. Items that are not MenuItems, such as separators, are
                // skipped.
                foreach (UIElement menuItem in ImageWTMFileMacroButton.ContextMenu.Items)
                {
                    if (menuItem is MenuItem)
                        (menuItem as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                }
            }
            if (ImageWTMFileMacroButton.ContextMenu != null)
            {
                // Anchors the popup to the button before opening it, then passes the opened menu
                // to the component's OnChangedValue.
                ImageWTMFileMacroButton.ContextMenu.PlacementTarget = ImageWTMFileMacroButton;
                ImageWTMFileMacroButton.ContextMenu.IsOpen = true;
                component.OnChangedValue(ImageWTMFileMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem subItem = (sender as MenuItem);
            if (subItem != null)
            {
                // Tag holds the macro in square-bracket form. Every '[' and ']' is replaced with
                // the configured delimiters, so "[X]" with start "<" and end ">" becomes "<X>".
                string insertText = subItem.Tag.ToString();
                ImageWatermarksComponent srcComponent = (this.DataContext as ImageWatermarksComponent);
                if (srcComponent.GlobalValues != null && srcComponent.GlobalValues.ContainsKey("macroStart") && srcComponent.GlobalValues.ContainsKey("macroEnd"))
                {
                    insertText = insertText.Replace("[", srcComponent.GlobalValues["macroStart"].ToString());
                    insertText = insertText.Replace("]", srcComponent.GlobalValues["macroEnd"].ToString());
                }
                // The text is inserted at the caret, not appended. With the caret at 4 and a
                // 6-character insert, the caret moves to 10, just after the inserted macro.
                int pos = (FileNameBox as TextBox).CaretIndex;

                (FileNameBox as TextBox).Text = (FileNameBox as TextBox).Text.Insert(pos, insertText);
                // The text was set in code, so it is pushed to the source here. The TextChanged it
                // raised is marked handled because no key press preceded it.
                FileNameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                (FileNameBox as TextBox).CaretIndex = pos + insertText.Length;
            }
        }

    }
}
