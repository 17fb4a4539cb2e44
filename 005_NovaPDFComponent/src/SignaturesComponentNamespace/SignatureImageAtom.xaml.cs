/*
 * Code-behind for a WPF control that picks a signature image file and inserts macro tokens into
 * its path box. Browsing seeds the open-file dialog from the current path after expanding
 * environment variables and macros with the oemID, isServer and filesPath entries of GlobalValues
 * on the SignaturesComponent DataContext. A chosen file or inserted macro is written to
 * FileTextBox and pushed to the bound source right away. Two flags, set on key presses, mark text
 * changes that do not come from typing as handled. The macro menu is built on the first click and
 * reused after that.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
	public partial class SignatureImageAtom : WAFramework.Atom
	{
		/// <summary>
		/// Set by a key press in FileTextBox and cleared by the next TextChanged; while it is
		/// false, TextChanged is marked handled, so changes made from code stop there.
		/// </summary>
		private bool suggestAutocompletion;
		/// <summary>
		/// Same role as suggestAutocompletion, but for UserNameBox.
		/// </summary>
		private bool suggestAutocompletionUsername;

		public SignatureImageAtom()
			: base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opens the dialog in the folder of the current path when that file exists, otherwise in
		/// the Personal folder.
		/// </summary>
		private void BrowseClick(object sender, RoutedEventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();

			StringBuilder filter = new StringBuilder(1024);
			// Filter entries are description|pattern pairs joined by pipes; the first entry lists
			// every supported extension at once.
			filter.Append("All supported image formats|*.bmp;*.dds;*.gif;*.ico;*.jpg;*.jif;*.jpeg;*.jpe;*.pbm;*.pcx;*.png;*.ppm;*.psd;*.tga;*.targa;*.tif;*.tiff;*.xbm");
			filter.Append("|Windows or OS/2 Bitmap File (*.bmp)|*.bmp");
			filter.Append("|DirectDraw Surface (*.dds)|*.dds");
			filter.Append("|Graphics Interchange Format (*.gif)|*.gif");
			filter.Append("|Windows Icon (*.ico)|*.ico");
			filter.Append("|Independent JPEG Group (*.jpg, *.jif, *.jpeg, *.jpe)|*.jpg;*.jif;*.jpeg;*.jpe");
			filter.Append("|Portable Bitmap (Binary) (*.pbm)|*.pbm");
			filter.Append("|Zsoft Paintbrush PCX Bitmap Format (*.pcx)|*.pcx");
			filter.Append("|Portable Network Graphics (*.png)|*.png");
			filter.Append("|Portable Pixelmap (Binary) (*.ppm)|*.ppm");
			filter.Append("|Adobe Photoshop (*.psd)|*.psd");
			filter.Append("|Truevision Targa Files (*.tga, *.targa)|*.tga;*.targa");
			filter.Append("|Tagged Image File Format (*.tif, *.tiff)|*.tif;*.tiff");
			filter.Append("|X11 Bitmap Format (*.xbm)|*.xbm");
			filter.Append("|All Files (*.*)|*.*");

			// The dialog appends this extension when the user types a name without one.
			openFileDialog.DefaultExt = ".bmp";
			openFileDialog.Filter = filter.ToString();

			try
			{
				// A null Text skips the setup, so the dialog keeps its own initial folder and
				// name.
				if (FileTextBox.Text != null)
				{
					// Environment variables are expanded first and macros second, so both may
					// appear in the stored path.
					String filePath = Environment.ExpandEnvironmentVariables(FileTextBox.Text);
					filePath = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(filePath, (((base.DataContext as SignaturesComponent).GlobalValues)["oemID"].ToString()), Convert.ToBoolean(((base.DataContext as SignaturesComponent).GlobalValues)["isServer"]), ((base.DataContext as SignaturesComponent).GlobalValues)["filesPath"].ToString());

					if (filePath != String.Empty)
					{
						// Splits the path at its last backslash: for "C:\img\sig.png" the index is
						// 6, giving folder "C:\img" and name "sig.png".
						int index = filePath.LastIndexOf("\\");
						if (index > 0)
						{
							if (File.Exists(filePath))
							{
								// The folder part goes through macro expansion again with the same
								// GlobalValues.
								openFileDialog.InitialDirectory = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(filePath.Substring(0, index), ((base.DataContext as SignaturesComponent).GlobalValues)["oemID"].ToString(), Convert.ToBoolean(((base.DataContext as SignaturesComponent).GlobalValues)["isServer"]), ((base.DataContext as SignaturesComponent).GlobalValues)["filesPath"].ToString());
								openFileDialog.FileName = filePath.Substring(index + 1, filePath.Length - index - 1);
							}
							else
							{
								openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
								openFileDialog.FileName = String.Empty;
							}
						}
						else
						{
							// With no backslash, or one only at position 0, the text is read as a
							// name inside the default files folder.
							String macroFilesPath = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(NovaPDFUtils.NovaUtil.MacroTemplates.DefaultFiles, (((base.DataContext as SignaturesComponent).GlobalValues)["oemID"].ToString()), Convert.ToBoolean(((base.DataContext as SignaturesComponent).GlobalValues)["isServer"]), ((base.DataContext as SignaturesComponent).GlobalValues)["filesPath"].ToString());
							if (File.Exists(macroFilesPath + "\\" + filePath))
							{
								openFileDialog.InitialDirectory = macroFilesPath;
								openFileDialog.FileName = filePath;
							}
							else
							{
								openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
								openFileDialog.FileName = String.Empty;
							}
						}
					}
					else
					{
						openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
						openFileDialog.FileName = String.Empty;
					}
				}

			}
			catch
			{
				// Any exception during setup, such as a DataContext that is not a
				// SignaturesComponent or a missing GlobalValues key, falls back to the Personal
				// folder with no name.
				openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				openFileDialog.FileName = String.Empty;
			}

			// ShowDialog returns a nullable bool; only true means the user accepted a file.
			Nullable<bool> result = openFileDialog.ShowDialog();

			if (result == true)
			{
				FileTextBox.Text = openFileDialog.FileName;
				// Pushes the new path to the bound source now instead of waiting for the binding's
				// own update trigger.
				FileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			}
		}

		private void FileTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!this.suggestAutocompletion)
			{
				e.Handled = true;
				return;
			}
			this.suggestAutocompletion = false;
		}

		/// <summary>
		/// PreviewKeyDown fires before the text changes, so the flag is already set when the typed
		/// character's TextChanged arrives.
		/// </summary>
		private void FileTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			this.suggestAutocompletion = true;
		}

		private void UserNameBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!this.suggestAutocompletionUsername)
			{
				e.Handled = true;
				return;
			}
			this.suggestAutocompletionUsername = false;
		}

		private void UserNameBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			this.suggestAutocompletionUsername = true;
		}

		/// <summary>
		/// Builds the macro menu once, hiding page, counter, document-property and PDF-name macros
		/// for this field, then opens it under the button.
		/// </summary>
		private void MacroClick(object sender, RoutedEventArgs e)
		{
			if (SignatureGraphicalImageMacroButton.ContextMenu == null)
			{
				NovaPDFUtils.NovaUtil.MacroContextMenu contextMenu = new NovaPDFUtils.NovaUtil.MacroContextMenu();
				contextMenu.PageIndexVisibility = Visibility.Collapsed;
				contextMenu.PageCountVisibility = Visibility.Collapsed;
				contextMenu.DocumentNameVisibility = Visibility.Visible;
				contextMenu.DocumentTitleVisibility = Visibility.Collapsed;
				contextMenu.DocumentSubjectVisibility = Visibility.Collapsed;
				contextMenu.DocumentAuthorVisibility = Visibility.Collapsed;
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
				contextMenu.PDFFileNameVisibility = Visibility.Collapsed;
				contextMenu.ApplicationNameVisibility = Visibility.Visible;
				contextMenu.PrinterNameVisibility = Visibility.Visible;
				contextMenu.ProfileNameVisibility = Visibility.Visible;
				if ((base.DataContext as SignaturesComponent).GlobalValues != null &&
					(base.DataContext as SignaturesComponent).GlobalValues.ContainsKey("macroStart") &&
					(base.DataContext as SignaturesComponent).GlobalValues.ContainsKey("macroEnd"))
				{
					// Custom macro delimiters are copied only when both macroStart and macroEnd
					// exist in GlobalValues.
					contextMenu.MacroStart = (base.DataContext as SignaturesComponent).GlobalValues["macroStart"].ToString();
					contextMenu.MacroEnd = (base.DataContext as SignaturesComponent).GlobalValues["macroEnd"].ToString();
				}
				// The menu comes from the MacroContextMenu's resources, and the configured object
				// becomes its DataContext.
				SignatureGraphicalImageMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as ContextMenu;
				SignatureGraphicalImageMacroButton.ContextMenu.DataContext = contextMenu;
				// Only top-level MenuItem entries get the click handler; other elements are
				// skipped.
				foreach (UIElement item in SignatureGraphicalImageMacroButton.ContextMenu.Items)
				{
					if (item is MenuItem)
					{
						(item as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
					}
				}
			}
			// This check also covers FindResource returning nothing usable, which leaves
			// ContextMenu null.
			if (SignatureGraphicalImageMacroButton.ContextMenu != null)
			{
				SignatureGraphicalImageMacroButton.ContextMenu.PlacementTarget = SignatureGraphicalImageMacroButton;
				SignatureGraphicalImageMacroButton.ContextMenu.IsOpen = true;
				(base.DataContext as SignaturesComponent).OnChangedValue(SignatureGraphicalImageMacroButton.ContextMenu);
			}
		}

		/// <summary>
		/// Inserts the clicked item's Tag at the caret, swapping square brackets for the configured
		/// delimiters: with "&lt;" and "&gt;", a tag of "[X]" becomes "&lt;X&gt;".
		/// </summary>
		private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;

			if (menuItem != null)
			{
				String macro = menuItem.Tag.ToString();

				if ((base.DataContext as SignaturesComponent).GlobalValues != null &&
					(base.DataContext as SignaturesComponent).GlobalValues.ContainsKey("macroStart") &&
					(base.DataContext as SignaturesComponent).GlobalValues.ContainsKey("macroEnd"))
				{
					macro = macro.Replace("[", (base.DataContext as SignaturesComponent).GlobalValues["macroStart"].ToString());
					macro = macro.Replace("]", (base.DataContext as SignaturesComponent).GlobalValues["macroEnd"].ToString());
				}
				// The caret is saved before Text is replaced, then placed after the inserted
				// macro: caret 4 with a 6-character macro ends at 10.
				int caretIndex = FileTextBox.CaretIndex;
				FileTextBox.Text = FileTextBox.Text.Insert(caretIndex, macro);
				FileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				FileTextBox.CaretIndex = caretIndex + macro.Length;
			}
		}
	}
}
