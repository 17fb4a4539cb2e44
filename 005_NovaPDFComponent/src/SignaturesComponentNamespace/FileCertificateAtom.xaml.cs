/*
 * Code-behind for the control where the user picks the PFX certificate file and optional folder
 * credentials. It expects its DataContext to be a SignaturesComponent whose GlobalValues supply
 * oemID, isServer and filesPath, and optionally macroStart and macroEnd. The browse button starts
 * the file dialog from whatever the text box currently points to. The macro button lazily builds a
 * context menu once and reuses it. Its items insert macro tags at the caret. Text set by the
 * dialog or a macro is pushed to the bound source at once. Two flags decide which TextChanged
 * events keep bubbling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
	/// <summary>
	/// Interaction logic for FileCertificateAtom.xaml
	/// </summary>
	public partial class FileCertificateAtom
	{
		#region fields
		// fields used by the AutoCompleteBox
		// needed because the TextChanged event is non-standard
		bool suggestAutocompletion = false;
        /// <summary>
        /// Same role as suggestAutocompletion, but for the folder user name box.
        /// </summary>
        bool suggestAutocompletionFolder = false;
		#endregion

		#region ctor
		/// <summary>
		/// Creates a new object
		/// </summary>
		public FileCertificateAtom()
		{
			InitializeComponent();
		}
		#endregion

		#region UI events implementation
		private void BrowseClick(object sender, RoutedEventArgs e)
		{
			OpenFileDialog openDlg = new OpenFileDialog();

			openDlg.DefaultExt = ".pfx";
			openDlg.Filter = "Personal Information Exchange (*.pfx, *.p12)|*.pfx;*.p12|All Files (*.*)|*.*";

			try
			{
				// Environment variables are expanded first, then product macros, so the dialog
				// sees a real path. Any failure here, such as a DataContext that is not a
				// SignaturesComponent or a missing key, falls back to the Personal folder in the
				// catch. If Text is null, the dialog keeps its defaults.
				if (FileNameBox.Text != null)
				{
					string file = System.Environment.ExpandEnvironmentVariables(FileNameBox.Text);

					file = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(file, ((base.DataContext as SignaturesComponent).GlobalValues)["oemID"].ToString(), Convert.ToBoolean(((base.DataContext as SignaturesComponent).GlobalValues)["isServer"]), ((base.DataContext as SignaturesComponent).GlobalValues)["filesPath"].ToString());

					if (file != string.Empty)
					{
						int index = file.LastIndexOf("\\");
						// For "C:\certs\a.pfx" the last backslash is at 8, giving directory
						// "C:\certs" and file "a.pfx". The directory and file name are taken only
						// if the file exists; otherwise the dialog falls back to the Personal
						// folder.
						if (index > 0)
						{
							if (File.Exists(file))
							{
								openDlg.InitialDirectory = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(file.Substring(0, index), ((base.DataContext as SignaturesComponent).GlobalValues)["oemID"].ToString(), Convert.ToBoolean(((base.DataContext as SignaturesComponent).GlobalValues)["isServer"]), ((base.DataContext as SignaturesComponent).GlobalValues)["filesPath"].ToString());
								openDlg.FileName = file.Substring(index + 1, file.Length - index - 1);
							}
							else
							{
								openDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
								openDlg.FileName = string.Empty;
							}
						}
						else
						{
							// With no backslash, or only a leading one, the value is looked up as
							// a name inside the expanded DefaultFiles folder, which matches how
							// FileCertificate resolves bare names.
							string filesFolder = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(NovaPDFUtils.NovaUtil.MacroTemplates.DefaultFiles, ((base.DataContext as SignaturesComponent).GlobalValues)["oemID"].ToString(), Convert.ToBoolean(((base.DataContext as SignaturesComponent).GlobalValues)["isServer"]), ((base.DataContext as SignaturesComponent).GlobalValues)["filesPath"].ToString());
							if (File.Exists(filesFolder + "\\" + file))
							{
								openDlg.InitialDirectory = filesFolder;
								openDlg.FileName = file;
							}
							else
							{
								openDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
								openDlg.FileName = string.Empty;
							}
						}
					}
					else
					{
						openDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
						openDlg.FileName = string.Empty;
					}
				}
			}
			catch
			{
				openDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				openDlg.FileName = string.Empty;
			}

			bool? showDialogRes = openDlg.ShowDialog();

			if (showDialogRes == true)
			{
				FileNameBox.Text = openDlg.FileName;
				// Pushes the chosen file to the bound source right away, not on the binding's
				// normal trigger.
				FileNameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			}
		}
		
		private void FileNameBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Each key press arms the flag, and the next TextChanged consumes it and passes
			// through. Changes made in code, such as a browse or macro insert, arrive unarmed and
			// are marked handled, so they stop bubbling.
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

        private void FolderUserNameBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (!suggestAutocompletionFolder) {
                e.Handled = true;
                return;
            }
            suggestAutocompletionFolder = false;
        }

        private void FolderUserNameBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            suggestAutocompletionFolder = true;
        }

		private void MacroClick(object sender, RoutedEventArgs e)
		{
			// The menu is built and wired only on the first click; later clicks reopen the same
			// instance, so the Click handlers are not attached twice.
			if (SignatureFileCertMacroButton.ContextMenu == null)
			{
				MacroContextMenu contextMenu = new MacroContextMenu()
				{
					PageIndexVisibility = Visibility.Collapsed,
					PageCountVisibility = Visibility.Collapsed,
					DocumentNameVisibility = Visibility.Visible,
					DocumentTitleVisibility = Visibility.Collapsed,
					DocumentSubjectVisibility = Visibility.Collapsed,
					DocumentAuthorVisibility = Visibility.Collapsed,
					DateVisibility = Visibility.Visible,
					YearVisibility = Visibility.Visible,
					MonthVisibility = Visibility.Visible,
					DayVisibility = Visibility.Visible,
					TimeVisibility = Visibility.Visible,
					HourVisibility = Visibility.Visible,
					MinuteVisibility = Visibility.Visible,
					SecondVisibility = Visibility.Visible,
					CounterVisibility = Visibility.Collapsed,

					WorkstationVisibility = Visibility.Visible,
					UserNameVisibility = Visibility.Visible,
					DomainVisibility = Visibility.Visible,

					PDFFileNameVisibility = Visibility.Collapsed,
					ApplicationNameVisibility = Visibility.Visible,
					PrinterNameVisibility = Visibility.Visible,
					ProfileNameVisibility = Visibility.Visible
				};
                // Custom macro delimiters apply only when both keys are present; otherwise the
                // menu keeps its own defaults.
                if ((base.DataContext as SignaturesComponent).GlobalValues != null && (base.DataContext as SignaturesComponent).GlobalValues.ContainsKey("macroStart") &&
                    (base.DataContext as SignaturesComponent).GlobalValues.ContainsKey("macroEnd")) {
                    contextMenu.MacroStart = (base.DataContext as SignaturesComponent).GlobalValues["macroStart"].ToString();
                    contextMenu.MacroEnd = (base.DataContext as SignaturesComponent).GlobalValues["macroEnd"].ToString();
                }
				// The menu comes from the MacroContextMenu's resources and gets that object as
				// DataContext, which lets its items follow the visibility settings above.
				SignatureFileCertMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as ContextMenu;
				SignatureFileCertMacroButton.ContextMenu.DataContext = contextMenu;
				foreach (var item in SignatureFileCertMacroButton.ContextMenu.Items)
				{
					// Only direct MenuItem children are hooked; other items, such as separators,
					// are skipped.
					if (item is MenuItem)
						(item as MenuItem).Click += MacroMenuItem_Click;
				}
			}

			if (SignatureFileCertMacroButton.ContextMenu != null)
			{
				SignatureFileCertMacroButton.ContextMenu.PlacementTarget = SignatureFileCertMacroButton;
				SignatureFileCertMacroButton.ContextMenu.IsOpen = true;
                (base.DataContext as SignaturesComponent).OnChangedValue(SignatureFileCertMacroButton.ContextMenu);
			}
		}

		private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			if (menuItem != null)
			{
				// Tags are written with square brackets and rewritten to the configured
				// delimiters. With macroStart "<" and macroEnd ">", "[Date]" becomes "<Date>";
				// every bracket in the tag is replaced.
				string tag = menuItem.Tag.ToString();
                if ((base.DataContext as SignaturesComponent).GlobalValues != null && (base.DataContext as SignaturesComponent).GlobalValues.ContainsKey("macroStart") &&
                    (base.DataContext as SignaturesComponent).GlobalValues.ContainsKey("macroEnd")) {
                    tag = tag.Replace("[", (base.DataContext as SignaturesComponent).GlobalValues["macroStart"].ToString());
                    tag = tag.Replace("]", (base.DataContext as SignaturesComponent).GlobalValues["macroEnd"].ToString());
                }
                // The caret is read before Text is replaced, because assigning Text can move it.
                // For caret 5 and a six-character tag, it is restored to 11, just after the
                // insert.
                int index = this.FileNameBox.CaretIndex;
                this.FileNameBox.Text = this.FileNameBox.Text.Insert(index, tag);
                this.FileNameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                this.FileNameBox.CaretIndex = index + tag.Length;
			}
		}
		#endregion
	}
}
