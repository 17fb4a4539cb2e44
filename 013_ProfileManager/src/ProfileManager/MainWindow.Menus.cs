/*
 * Handles the main window's menus, breadcrumb, filter box, help and closing, and keeps the Set
 * Active button and the select-profile checkbox in line with the printer's active-profile
 * settings. Closing runs through ValidateSavePreset and then TrySaveBeforeClosing, which can ask
 * to save, stores the window placement in App.UserPrefs, runs the close handler and only then lets
 * the process exit. WndProc, hooked once the window handle exists, reacts to custom window
 * messages by saving and restarting, shutting down, or refreshing the active profile. The active
 * profile comes from the service's printer data when that names one, otherwise from a per-user
 * registry key. IsAppLoading is raised and then restored around some handlers, and
 * _deletedNovaCrumb links the two breadcrumb dropdown handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ServiceClient;
using WAFService = ServiceClient.WAFService;
using CustomControls;
using ProfileManager.Pages;
using System.Collections.ObjectModel;
using NovaPDFUtils.BreadcrumbDefinition;
using NovaPDFUtils;
using System.Windows.Input;
using LayoutEditor;
using Microsoft.Win32;
using ActivationClientLibrary;
using System.Diagnostics;
using System.ServiceProcess;
using Telemetry;
using Ops;
using FirstFloor.ModernUI.Presentation;
using System.Threading;

namespace ProfileManager
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IAppData
	{
		/// <summary>
		/// IsAppLoading is restored to its earlier value rather than to false, so a reset started
		/// while loading leaves the flag set. On Yes, the factory reset runs, the view-model preset
		/// list is emptied, and StateUnselected then resets the window state.
		/// </summary>
		private void ResetFactoryOption_Click(object sender, RoutedEventArgs e)
		{
			bool backupLoading = IsAppLoading;
			IsAppLoading = true;
			MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.YesNo)
			{
				MessageCaption = App._resources["MainWindowTitle"].ToString(),
				MessageText = App._resources["RemoveFactoryQuestion"] as string,
				Owner = this,
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
				Icon = this.Icon
			};

			messageBox.ShowDialog();

			if (messageBox.Result == MessageBoxWindow.ActualResult.Yes)
			{
				NovaUtil.ResetFactory();
				(this.DataContext as MainWindowViewModel).PresetList.Clear();
				StateUnselected();
			}

			IsAppLoading = backupLoading;
		}

		/// <summary>
		/// Before the dropdown opens, the crumb named by the "Content" resource is removed, then
		/// the one named by "GeneratePDF". Both removals write the same _deletedNovaCrumb field, so
		/// when both crumbs exist only the GeneratePDF crumb is remembered for the close handler to
		/// restore.
		/// </summary>
		private void breadcrumb_BreadcrumbItemDropDownOpened(object sender, BreadcrumbDefinition.BreadcrumbItemEventArgs e)
		{
			ObservableCollection<NovaCrumb> crumbs = ((sender as BreadcrumbBar).Root as NovaCrumb).Crumbs;

			IEnumerable<NovaCrumb> query = from p in crumbs
										   where p.Name == App._resources["Content"].ToString()
										   select p;

			if (query.Count() > 0)
			{
				this._deletedNovaCrumb = query.ToList()[0];
				crumbs.Remove(this._deletedNovaCrumb);
			}

			query = from p in crumbs
					where p.Name == App._resources["GeneratePDF"].ToString()
					select p;

			if (query.Count() > 0)
			{
				this._deletedNovaCrumb = query.ToList()[0];
				crumbs.Remove(this._deletedNovaCrumb);
			}
		}

		/// <summary>
		/// The Contains check stops the remembered crumb from being added twice when the dropdown
		/// closes more than once after a single removal.
		/// </summary>
		private void breadcrumb_BreadcrumbItemDropDownClosed(object sender, BreadcrumbDefinition.BreadcrumbItemEventArgs e)
		{
			NovaCrumb root = (sender as BreadcrumbBar).Root as NovaCrumb;

			if (!root.Crumbs.Contains(this._deletedNovaCrumb))
			{
				root.Crumbs.Add(this._deletedNovaCrumb);
			}
		}

		/// <summary>
		/// A selected preset must pass ValidateSavePreset before anything else runs; if it fails,
		/// the close is cancelled. Once the save prompt is done, Environment.Exit ends the process
		/// at once instead of letting the normal window close continue.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			bool bExit = true;
			if (PresetListBox.SelectedItem != null)
			{
				bExit = ValidateSavePreset(NovaUtil.Instance.Views[(PresetListBox.SelectedItem as WAFramework.Preset).Component].GuiHandler.RootComponent);
			}

			if (bExit)
			{
				TrySaveBeforeClosing(true, e);
				// Cancel in the save question keeps the window open.
				if (e.Cancel)
					return;

				// Both registry monitors are stopped here because Environment.Exit does not return
				// to any later cleanup.
				App.LogMonitor.StopRegistryMonitoring();
				LayoutEditorControl.LogMonitor.StopRegistryMonitoring();

				Environment.Exit(0);
				return;
			}

			e.Cancel = true;
		}

		/// <summary>
		/// The prompt appears only while SaveButton is enabled. Yes saves through SaveButton_Click,
		/// and Cancel sets e.Cancel only when allowCancel is true. WndProc calls this with
		/// allowCancel false and a null e. Window placement is stored in every case, and the close
		/// handler runs only when the close was not cancelled.
		/// </summary>
		private void TrySaveBeforeClosing(bool allowCancel, System.ComponentModel.CancelEventArgs e)
		{
			// Set when the current preset has no name yet, so the dialog shows an input box and a
			// text asking for a name.
			bool saveName = false;

			if (SaveButton.IsEnabled)//on saving
			{
				if (!App.VendorMode)
				{
					var itemName = NovaUtil.Instance.Views[(PresetListBox.SelectedItem as WAFramework.Preset).Component].GuiHandler.RootComponent.CurrentPreset.Metadata.Name;

					if (itemName == null || itemName == string.Empty)
					{
						saveName = true;
					}
				}
				// In vendor mode the root preset is exempt from the name requirement; only
				// non-root presets without a name trigger the input box.
				if ((App.VendorMode) && !(NovaUtil.Instance.Views[(PresetListBox.SelectedItem as WAFramework.Preset).Component].GuiHandler.RootComponent.CurrentPreset.IsRoot))
				{
					var itemName = NovaUtil.Instance.Views[(PresetListBox.SelectedItem as WAFramework.Preset).Component].GuiHandler.RootComponent.CurrentPreset.Metadata.Name;

					if (itemName == null || itemName == string.Empty)
					{
						saveName = true;
					}
				}

				MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.YesNoCancel)
				{
					MessageCaption = App._resources["MainWindowTitle"].ToString(),
					MessageText = saveName == true ? App._resources["SaveBeboreClosingWithProfileNameMessage"] as string : App._resources["SaveBeboreClosingMessage"] as string
				};

				if (saveName == true)
				{
					messageBox.SetInputTextBoxVisibility(Visibility.Visible);
				}

				messageBox.Owner = this;
				messageBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
				messageBox.Icon = this.Icon;

				// When a name was asked, nothing is saved or cancelled unless one was typed.
				if (messageBox.ShowDialog().HasValue && (!saveName || messageBox.Input != string.Empty && messageBox.Input != null))
				{
					if (messageBox.Result == MessageBoxWindow.ActualResult.Yes)
					{
						if (saveName == true)
						{
							// The typed name is stored in the preset metadata before saving, so
							// the save picks it up.
							NovaUtil.Instance.Views[(PresetListBox.SelectedItem as WAFramework.Preset).Component].GuiHandler.RootComponent.CurrentPreset.Metadata.Name = messageBox.Input;
						}

						// The button handler is reused here with a null sender and null event
						// arguments.
						SaveButton_Click(null, null);
					}
					else if (allowCancel && messageBox.Result == MessageBoxWindow.ActualResult.Cancel)
					{
						e.Cancel = true;
					}
				}
			}
			try
			{
				// This placement is saved even when the user cancelled, because it runs before the
				// e.Cancel check.
				App.UserPrefs.Maximized = this.WindowState == WindowState.Maximized;
				App.UserPrefs.WindowHeight = this.Height;
				App.UserPrefs.WindowWidth = this.Width;
				App.UserPrefs.WindowTop = this.Top;
				App.UserPrefs.WindowLeft = this.Left;
				App.UserPrefs.Save();

				if (!e.Cancel)
				{
					try
					{
						// Any failure in the close handler is swallowed so that the external
						// application below is still started.
						MainWindow.controlsManagement.CloseHandler.Close();
					}
					catch
					{
						//whatever happens close the application
					}
					UtilOps.StartApplication(App.OEMID, "GoogleAnalytics", -1, "", false, false);
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// An existing About window is reused, and Closed is hooked only when a new one is built.
		/// AboutControl.IsOpened stays true while the dialog is shown; GetHelpContext reads it to
		/// choose the About topic.
		/// </summary>
		private void AboutButton_Click(object sender, RoutedEventArgs e)
		{
			// About Control
			AboutControl _aboutControl = new AboutControl();

			// About Windows
			if (this.aboutWindow == null)
			{
				this.aboutWindow = new Window();
				this.aboutWindow.ShowInTaskbar = false;
				this.aboutWindow.Closed += new EventHandler(aboutWindow_Closed);
			}

			this.aboutWindow.Content = _aboutControl;
			this.aboutWindow.Icon = this.Icon;
			// Five units are added to the control's width for the window frame, and the height is
			// copied as it is.
			this.aboutWindow.Width = _aboutControl.Width + 5;
			this.aboutWindow.Height = _aboutControl.Height;

			//Loading data
			_aboutControl.LoadAboutData(App.OEMID, App.IsOEMVersion, App.IsSDKVersion, App.Rebranded, App.IsTrial, App.ProductName, App.Remote, App.Host, Convert.ToInt32(App.Port), App.FilesPath);
			AboutControl.IsOpened = true;

			this.aboutWindow.Owner = this;
			this.aboutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this.aboutWindow.ResizeMode = ResizeMode.NoResize;

			this.aboutWindow.Title = string.Format(App._resources["AboutWindowTitle"].ToString(), App.ProductName, App.MajorVersion);

			this.aboutWindow.ShowDialog();
		}

		/// <summary>
		/// Clearing the field makes the next About click build a new window, since a WPF window
		/// cannot be shown again after it has closed.
		/// </summary>
		private void aboutWindow_Closed(object sender, EventArgs e)
		{
			AboutControl.IsOpened = false;
			aboutWindow = null;
		}

		/// <summary>
		/// All three scope flags are turned off and the name text is cleared. FilterNameClear_Click
		/// clears only the name and turns AllFilter on instead.
		/// </summary>
		private void FilterClear_Click(object sender, RoutedEventArgs e)
		{
			MainWindowViewModel model = this.DataContext as MainWindowViewModel;

			model.PrivateFilter = false;
			model.PublicFilter = false;
			model.AllFilter = false;
			model.NameFilter = string.Empty;
		}

		private void FilterNameClear_Click(object sender, RoutedEventArgs e)
		{
			MainWindowViewModel model = this.DataContext as MainWindowViewModel;

			model.NameFilter = string.Empty;
			model.AllFilter = true;
		}

		/// <summary>
		/// On focus, the caret goes to the end of the current filter text and nothing is selected.
		/// </summary>
		private void NameFilterBox_Focus(object sender, RoutedEventArgs e)
		{
			MainWindowViewModel model = this.DataContext as MainWindowViewModel;

			this.nameFilterBox.CaretIndex = model.NameFilter.Length;
			this.nameFilterBox.SelectionLength = 0;
		}

		/// <summary>
		/// Right and Delete are swallowed when the caret is already at the end of the text, and End
		/// is swallowed when the filter is empty. Marking the key handled in Preview stops the
		/// KeyDown that would follow.
		/// </summary>
		private void nameFilterBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			MainWindowViewModel model = this.DataContext as MainWindowViewModel;

			if (e.Key == Key.Right && model.NameFilter.Length == nameFilterBox.CaretIndex)
			{
				e.Handled = true;

				return;
			}

			if (e.Key == Key.Delete && model.NameFilter.Length == nameFilterBox.CaretIndex)
			{
				e.Handled = true;

				return;
			}

			if (e.Key == Key.End && model.NameFilter.Length == 0)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Menu navigation is held back until CheckForSaving allows it; then the original
		/// MenuItem's Click is raised by hand, so the selection only changes after the save check.
		/// </summary>
		private void breadcrumb_MenuSelectionChanging(object sender, RoutedEventArgs e)
		{
			if (!CheckForSaving(this.PresetListBox.SelectedItem as WAFramework.Preset, this.PresetListBox))
			{
				return;
			}

			(e.OriginalSource as MenuItem).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
		}

		private void breadcrumb_ButtonSelectionChanging(object sender, RoutedEventArgs e)
		{
			if (!CheckForSaving(this.PresetListBox.SelectedItem as WAFramework.Preset, this.PresetListBox))
			{
				return;
			}

			// The event source can be an inner element of the button, so the tree is walked up to
			// the enclosing BreadcrumbButton; Click is raised on it and SelectCommand is run with
			// it as the target.
			var button = WAFramework.Util.TryFindParentByType(e.OriginalSource as DependencyObject, typeof(BreadcrumbButton)) as BreadcrumbButton;

			button.RaiseEvent(new RoutedEventArgs(BreadcrumbButton.ClickEvent));

			BreadcrumbButton.SelectCommand.Execute(null, button);
		}

		private void ImportProfiles_Click(object sender, RoutedEventArgs e)
		{
			ImportProfilesWindow window = new ImportProfilesWindow(this);
			window.Owner = this;
			// The window is registered with controlsManagement before ShowDialog, because the
			// modal call does not return until the window closes.
			controlsManagement.AddWindowEventHandlers(window, false);

			window.ShowDialog();
		}

		/// <summary>
		/// Open dialogs are checked first, in the order About, Import, Export, using their static
		/// IsOpened flags. Otherwise the tab index of the current state's view picks the topic, and
		/// tab 0 also uses the selected profile sub-tab. An index with no case gives -1.
		/// </summary>
		private int GetHelpContext()
		{
			//about window is opened
			if (AboutControl.IsOpened)
			{
				return 1529;
			}

			//import profiles window is opened
			if (ImportProfilesWindow.IsOpened)
			{
				return 1558;
			}

			//export profiles window is opened
			if (ExportProfilesWindow.IsOpened)
			{
				return 1777;
			}

			// The view is looked up by the component of the state machine's current state.
			int tabIndex = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].TabIndex;
			switch (tabIndex)
			{
				//Profiles
				case 0:
					switch (this.ManageProfilePages.ProfileTabControl.SelectedIndex)
					{
						case 0:
							return 1480;
						case 1:
							return 10;
						case 2:
							return 9;
						case 3:
							return 8;
						case 4:
							return 26;
						case 5:
							return 11;
						case 6:
							return 1478;
						case 7:
							return 1479;
						case 8:
							return 1494;
					}
					// Sub-tab indexes outside 0 to 8 break out of this inner switch and fall
					// through to the -1 at the end.
					break;
				case 1: return 1484;
				case 2: return 19;
				case 3: return 1485;
				case 4: return 1678;
				case 5: return 27;
				case 6: return 40;
				case 7: return 1489;
				case 8: return 1490;
				case 9: return 42;
				case 10: return 41;
				case 11: return 44;
				case 12: return 1300;
				case 13: return 1481;
				case 14: return 1491;
				case 15: return 1327;
				case 16: return 45;
				case 17: return 1483;
				case 18: return 1679;
				case 19: return 1680;
				case 20: return 1681;
				case 21: return 1682;
				case 22: return 1677;
				case 23: return 1683;
				case 24: return 1684;
				case 25: return 1713;
				case 26: return 1674;
				case 27: return 1676;
				case 28: return 1804;
				case 29: return 1803;
				case 30: return 1805;
				case 31: return 1816;
			}

			// HelpOption_Click replaces any result that is not above zero with the general help
			// topic.
			return -1;
		}

		/// <summary>
		/// In remote mode the help file sits directly under FilesPath; in local mode it sits in an
		/// OEMID subfolder, and FilesPath is expected to end with a separator. For example,
		/// FilesPath "C:\F\" and OEMID "X" give "C:\F\X\X.chm" locally.
		/// </summary>
		private void HelpOption_Click(object sender, RoutedEventArgs e)
		{
			string firstArg = string.Empty;
			if (App.Remote == true)
			{
				firstArg = App.FilesPath + "\\" + App.OEMID + ".chm";
			}
			else
			{
				firstArg = App.FilesPath + App.OEMID + "\\" + App.OEMID + ".chm";
			}

			int contextId = GetHelpContext();
			string topicId = contextId > 0 ? contextId.ToString() : ((int)NovaUserInterface.HelpConstants.general).ToString();

			// With the TopicId navigator and a null parent, the compiled help file opens at the
			// numeric topic passed as a string.
			System.Windows.Forms.Help.ShowHelp(null, firstArg, System.Windows.Forms.HelpNavigator.TopicId, topicId);
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		/// <summary>
		/// The menu is anchored to the button that was clicked, and it is registered with
		/// controlsManagement each time it opens; unchecking the button closes it.
		/// </summary>
		private void ToggleButton_Click(object sender, RoutedEventArgs e)
		{
			if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
			{
				OptionsMenu.PlacementTarget = sender as UIElement;
				OptionsMenu.IsOpen = true;
				MainWindow.controlsManagement.AddContextMenuEventHandler(OptionsMenu, null, false);
			}
			else
			{
				OptionsMenu.IsOpen = false;
			}
		}

		/// <summary>
		/// Leaving the menu only unchecks the button, so the next click checks it and opens the
		/// menu again.
		/// </summary>
		private void OptionsMenu_MouseLeave(object sender, MouseEventArgs e)
		{
			this.OptionsButton.IsChecked = false;
		}

		private void HelpButton_Click(object sender, RoutedEventArgs e)
		{
			if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
			{
				HelpMenu.PlacementTarget = sender as UIElement;
				HelpMenu.IsOpen = true;
				MainWindow.controlsManagement.AddContextMenuEventHandler(HelpMenu, null, false);
			}
			else
			{
				HelpMenu.IsOpen = false;
			}
		}

		private void HelpMenu_MouseLeave(object sender, MouseEventArgs e)
		{
			this.HelpButton.IsChecked = false;
		}

		private void ExportProfilesButton_Click(object sender, RoutedEventArgs e)
		{
			ExportProfilesWindow window = new ExportProfilesWindow(this.Icon);
			window.Owner = this;
			controlsManagement.AddWindowEventHandlers(window, false);

			// A true dialog result goes to the save handler; false or null goes to the cancel
			// handler.
			if (window.ShowDialog() == true)
			{
				controlsManagement.SaveHandler.Save(window);
			}
			else
			{
				controlsManagement.CancelHandler.Cancel(window);
			}
		}

		/// <summary>
		/// The hook needs the native window handle, which first exists when OnSourceInitialized
		/// runs, so it cannot be added earlier.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			System.Windows.Interop.HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
			source.AddHook(new HwndSourceHook(WndProc));
		}

		/// <summary>
		/// A license or language change saves without allowing cancel, waits three seconds, starts
		/// the same executable with the original command line, and shuts down. A deactivation saves
		/// and shuts down without restarting. Exceptions are swallowed, and handled is never set,
		/// so WPF still processes every message.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			try
			{
				if (msg == WM_LICENSE_CHANGED || msg == WM_LANGUAGE_CHANGED)
				{
					TrySaveBeforeClosing(false, null);

					//to avoid multiple novapdf instances
					System.Threading.Thread.Sleep(3000);
					Process.Start(Application.ResourceAssembly.Location, App.commandLine);
					Application.Current.Shutdown();
				}
				else if (msg == WM_LICENSE_DEACTIVATED)
				{
					TrySaveBeforeClosing(false, null);
					Application.Current.Shutdown();
				}

				if (msg == NovaUtil.WM_PROFILE_ACTIVE_CHANGED)
				{
					SetActiveProfile();
					EnableActiveButton();
				}
				else if (msg == WM_SEND_TELEMETRY)
				{
					// wParam 1 turns sending on; in that case the window's own event handlers are
					// registered before the flag is set.
					if (wParam.ToInt32() == 1)
					{
						controlsManagement.AddWindowEventHandlers(this, true);
					}

					controlsManagement.SetSendingFlag(wParam.ToInt32() == 1);
				}
			}
			catch (System.Exception)
			{
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// A real click, with a non-null sender, is refused when printer data is missing or already
		/// names an active profile; a call with a null sender skips that check. After a change, the
		/// button is disabled because the selected preset is now the active one.
		/// </summary>
		private void ActiveButton_Click(object sender, RoutedEventArgs e)
		{
			WAFService.PrinterProfilesData printerData = NovaUtil.GetPrinterActiveProfileData(App.PrinterGUID);
			if (sender != null)
			{
				if (printerData == null || (printerData != null && !string.IsNullOrEmpty(printerData.ActiveProfile)))
				{
					new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok)
					{
						MessageCaption = App._resources["MainWindowTitle"].ToString(),
						MessageText = App._resources["ActiveProfileNotAllowed"] as string,
						Owner = this,
						WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
						Icon = this.Icon
					}.ShowDialog();
					return;
				}
			}
			// The default Guid format has no braces, so they are added here, giving a value such
			// as "{1b4e28ba-2fa1-11d2-883f-0016d3cca427}".
			NovaUtil.ReplaceLocalActiveProfile("{" + (PresetListBox.SelectedItem as WAFramework.Preset).Id.ToString() + "}");

			SetActiveProfile();

			NovaUtil.Instance.BroadcastChangedActiveMessage();

			this.ActiveButton.IsEnabled = false;
		}

		/// <summary>
		/// A printer active profile or a ban on private profiles disables the button and marks it
		/// for the hint. Otherwise the button is enabled only when a preset is selected that is
		/// neither the active profile nor in InvisibleProfiles. With no printer data, the same
		/// selection rule applies.
		/// </summary>
		public void EnableActiveButton()
		{
			bool hint = false;

			WAFService.PrinterProfilesData printerData = NovaUtil.GetPrinterActiveProfileData(App.PrinterGUID);
			if (printerData != null)
			{
				if (!string.IsNullOrEmpty(printerData.ActiveProfile) ||
					(printerData.AllowPrivateProfiles == false))
				{
					ActiveButton.IsEnabled = false;
					hint = true;
				}
				else
				{
					if (PresetListBox.SelectedItems != null && PresetListBox.SelectedItems.Count > 0)
					{
						WAFramework.Preset currPreset = PresetListBox.SelectedItems[0] as WAFramework.Preset;

						// The active-profile match lowercases both ids so that case differences do
						// not count; the InvisibleProfiles lookup uses the default Guid string as
						// it is.
						if (currPreset.Id.ToString().ToLower().Equals((this.DataContext as MainWindowViewModel).ActiveProfileID.ToString().ToLower()) ||
							(this.DataContext as MainWindowViewModel).InvisibleProfiles.Contains(currPreset.Id.ToString()))
						{
							this.ActiveButton.IsEnabled = false;
						}
						else
						{
							this.ActiveButton.IsEnabled = true;
						}
					}
					else
					{
						this.ActiveButton.IsEnabled = false;
					}
				}
			}
			else
			{
				if (PresetListBox.SelectedItems != null && PresetListBox.SelectedItems.Count > 0)
				{
					WAFramework.Preset currPreset = PresetListBox.SelectedItems[0] as WAFramework.Preset;

					if (currPreset.Id.ToString().ToLower().Equals((this.DataContext as MainWindowViewModel).ActiveProfileID.ToString().ToLower()) ||
						(this.DataContext as MainWindowViewModel).InvisibleProfiles.Contains(currPreset.Id.ToString()))
					{
						this.ActiveButton.IsEnabled = false;
					}
					else
					{
						this.ActiveButton.IsEnabled = true;
					}
				}
				else
				{
					this.ActiveButton.IsEnabled = false;
				}
			}

			try
			{
				// The hint tooltip appears only when the printer's policy disabled the button; a
				// disable caused by the selection clears the tooltip.
				if (!ActiveButton.IsEnabled && hint)
				{
					ActiveButton.ToolTip = App._resources["ShowSelectHint"].ToString();
				}
				else
				{
					ActiveButton.ToolTip = null;
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// An active profile set in the printer data wins and locks the checkbox. Otherwise
		/// ActiveProfileGUID is read from the current user's registry, and the checkbox is enabled
		/// when the select dialog is not forced or may be hidden. Errors are written to the log.
		/// </summary>
		public void SetActiveProfile()
		{
			try
			{
				WAFService.PrinterProfilesData printerData = NovaUtil.GetPrinterActiveProfileData(App.PrinterGUID);
				if (printerData != null && !string.IsNullOrEmpty(printerData.ActiveProfile))
				{
					(this.DataContext as MainWindowViewModel).ActiveProfileID = Guid.Parse(printerData.ActiveProfile);
					ShowSelectProfilesCheck.IsEnabled = false;
				}
				else
				{
					// Backslashes in the printer name would add registry levels, so they become
					// commas; for example, "\\srv\p" becomes ",,srv,p".
					string keyPath = "SOFTWARE\\Prilaria\\novaPDF " + App.MajorVersion + "\\" + App.OEMID + "\\" + App.RemotePrinterName.Replace('\\', ',');
					RegistryKey key = (RegistryKey)Registry.CurrentUser.OpenSubKey(keyPath);
					string value;

					try
					{
						// A missing key makes the whole expression null, which gives Guid.Empty. A
						// key without the value throws on ToString; that is logged, and
						// ActiveProfileID keeps its earlier value.
						value = key?.GetValue("ActiveProfileGUID").ToString();
						if (!string.IsNullOrEmpty(value))
						{
							(this.DataContext as MainWindowViewModel).ActiveProfileID = Guid.Parse(value);
						}
						else
						{
							(this.DataContext as MainWindowViewModel).ActiveProfileID = Guid.Empty;
						}
					}
					catch (Exception e)
					{
						Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
							new StackFrame(true).GetFileLineNumber(), "INFO", "SetActiveProfile: cannot read ActiveProfileGUID key - " + e.Message.ToString());
					}
					if (printerData.ShowSelectProfile == false ||
					   (printerData.ShowSelectProfile == true && printerData.AllowHideDialog == true))
					{
						ShowSelectProfilesCheck.IsEnabled = true;
					}
					else
					{
						ShowSelectProfilesCheck.IsEnabled = false;
					}
				}

				try
				{
					if (!ShowSelectProfilesCheck.IsEnabled)
					{
						ShowSelectProfilesCheck.ToolTip = App._resources["ShowSelectHint"].ToString();
					}
					else
					{
						ShowSelectProfilesCheck.ToolTip = null;
					}
				}
				catch (Exception e)
				{
					Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
						new StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetList: " + e.Message);
				}
			}
			catch (Exception ex)
			{
				Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
					new StackFrame(true).GetFileLineNumber(), "ERROR", "SetActiveProfile: Error - " + ex.Message);
			}
		}

		/// <summary>
		/// The Set Active button is shown only while the tab named "ProfileTab" is selected.
		/// </summary>
		private void ManagementTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			bool backupLoading = IsAppLoading;
			IsAppLoading = true;

			string name = ((sender as TabControl).SelectedItem as TabItem).Name;

			if (name == "ProfileTab")
			{
				ActiveButton.Visibility = Visibility.Visible;
			}
			else
			{
				ActiveButton.Visibility = Visibility.Collapsed;
			}

			IsAppLoading = backupLoading;
		}

		/// <summary>
		/// The key is opened for writing, and the view-model flag is stored as the string "1" or
		/// "0"; failures are only logged.
		/// </summary>
		private void ShowSelectProfilesCheck_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string keyPath = "SOFTWARE\\Prilaria\\novaPDF " + App.MajorVersion + "\\" + App.OEMID + "\\" + App.RemotePrinterName.Replace('\\', ',');
				RegistryKey key = (RegistryKey)Registry.CurrentUser.OpenSubKey(keyPath, true);
				key.SetValue("ShowSelectProfileDialog", ((MainWindowViewModel)this.DataContext).ShowSelectProfiles ? "1" : "0", RegistryValueKind.String);
				key.Close();
			}
			catch (Exception ex)
			{
				Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
					new StackFrame(true).GetFileLineNumber(), "INFO", "ShowSelectProfilesCheck_Click: cannot set ShowSelectProfileDialog key - " + ex.Message.ToString());
			}
		}

		/// <summary>
		/// "1" gives true and any other non-empty value gives false; a missing key or value throws,
		/// is logged, and sets the flag to false.
		/// </summary>
		public void GetShowSelectProfileDialog()
		{
			try
			{
				string keyPath = "SOFTWARE\\Prilaria\\novaPDF " + App.MajorVersion + "\\" + App.OEMID + "\\" + App.RemotePrinterName.Replace('\\', ',');
				RegistryKey key = (RegistryKey)Registry.CurrentUser.OpenSubKey(keyPath);
				string value = key.GetValue("ShowSelectProfileDialog").ToString();
				if (!string.IsNullOrEmpty(value))
				{
					((MainWindowViewModel)this.DataContext).ShowSelectProfiles = value.ToString() == "1" ? true : false;
				}
				key.Close();
			}
			catch (Exception ex)
			{
				Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
					new StackFrame(true).GetFileLineNumber(), "INFO", "ShowSelectProfilesCheck_Click: cannot set ShowSelectProfileDialog key - " + ex.Message.ToString());

				((MainWindowViewModel)this.DataContext).ShowSelectProfiles = false;
			}
		}

		/// <summary>
		/// Each profile whose IsVisible is false is added to InvisibleProfiles, which
		/// EnableActiveButton checks; the collection is not cleared first.
		/// </summary>
		public void GetInvisibleProfiles()
		{
			try
			{
				IEnumerable<WAFService.PrinterInfo> invisibleProfiles = NovaUtil.GetInvisibleProfiles();

				foreach (WAFService.PrinterInfo profile in invisibleProfiles)
				{
					if (!profile.IsVisible)
					{
						(this.DataContext as MainWindowViewModel).InvisibleProfiles.Add(profile.ProfileGuid);
					}
				}
			}
			catch (Exception e)
			{
				Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
					new StackFrame(true).GetFileLineNumber(), "ERROR", "GetInvisibleProfiles: Error - " + e.Message);
			}
		}

		/// <summary>
		/// On the "Actions" tab the selected preset's Id is passed and the last flag is true; on
		/// other tabs the current view's root component GUID is passed. With no selection, null is
		/// passed.
		/// </summary>
		public void AddContextMenuHandler(object sender, ContextMenu contextMenu)
		{
			if ((ManagementTabControl.SelectedItem as TabItem).Name == "Actions")
			{
				controlsManagement.AddContextMenuEventHandler(contextMenu, PresetListBox.SelectedItems != null && PresetListBox.SelectedItems.Count > 0 ? (PresetListBox.SelectedItems[0] as WAFramework.Preset).Id.ToString() : null, true);
			}
			else
			{
				controlsManagement.AddContextMenuEventHandler(contextMenu, PresetListBox.SelectedItems != null && PresetListBox.SelectedItems.Count > 0 ? NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.RootComponent.GUID.ToString() : null, false);
			}
		}

		/// <summary>
		/// 0xffff is HWND_BROADCAST, so every top-level window receives the message on each
		/// activation; SendNotifyMessage does not wait for other processes to handle it.
		/// </summary>
		private void AppMainWindow_Activated(object sender, System.EventArgs e)
		{
			MessageHelper.SendNotifyMessage(0xffff, WM_ACTIVATE_OAUTH, 0, 0);
		}
	}
}
