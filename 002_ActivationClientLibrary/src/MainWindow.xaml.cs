/*
 * Works out which licensing state the activation window is in and shows only the controls that fit
 * that state. CheckState reads product data, the Oem license files in the common application data
 * folder, manifest keys and the registry. From these it sets the view model's State along with
 * edition, quantity and expiry details, and fills the fields hasReccurentCheck,
 * strictReccurentCheck, mustReactivateLicense and gracePeriodLicense. UpdateControls then
 * collapses every button and link, shows the ones for the current State, and loads announcements
 * into the browser grid for trial states. SetControlsVisibility reads those fields, so CheckState
 * has to run before it.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Timers;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Telemetry;
using System.Windows.Resources;
using Microsoft.Win32;
using System.Windows.Threading;
using Ops;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Security.AccessControl;
using System.Security.Principal;
using ServiceClient.WAFService;
using DeactivationClientLibrary;
using System.Web.Services.Description;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using CryptUtil;
using CustomControls;


namespace ActivationClientLibrary {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IAppData {

		/// <summary>
		/// Rebuilds the state from scratch on each call: the flags are reset, State starts at None
		/// and the branches below pick a state, and any path that leaves State at None ends as
		/// ErrorLicense. With updateControls false, only the view model and fields change, and the
		/// controls keep their old visibility until UpdateControls runs.
		/// </summary>
		public void CheckState(bool updateControls) {

			if (!LoadCTMData())
			{
				// When product data can't be loaded, the title, labels and paths below are built
				// with an empty product name.
				ProductName = string.Empty;
			}			

			Title = string.Format(_resources["ApplicationTitle"].ToString(),
				ProductName, MajorVersion);

			ActivationViewModel avm = DataContext as ActivationViewModel;

			Ops.UtilOps.TryCopyLicFile(ProductName,avm.Oem);

			avm.State = States.None;
			avm.KeyBasedOnlineActivation = true;
			
			// Message names are prefixed with the Oem, so each Oem registers its own set of names.
			WM_LICENSE_CHANGED = Ops.MessageHelper.RegisterWindowMessage(avm.Oem + "LicenseChanged");
			WM_LICENSE_DEACTIVATED = Ops.MessageHelper.RegisterWindowMessage(avm.Oem + "LicenseDeactivated");
			WM_LICENSE_REFRESH = Ops.MessageHelper.RegisterWindowMessage(avm.Oem + "RefreshLicense");
			WM_SHOW_EXISTING = Ops.MessageHelper.RegisterWindowMessage(avm.Oem + "ActivationClient");

			// The path ends with a backslash so file names can be appended directly, giving
			// CommonApplicationData\Prilaria\<ProductName> <MajorVersion>\<Oem>\.
			string actsDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
							 "\\Prilaria\\" + ProductName + " " + MajorVersion + "\\" + avm.Oem + "\\";
			
			// These flags are only set in strict recurrent-check mode further down. Clearing them
			// here stops an earlier call's result from showing the load-response button in
			// SetControlsVisibility.
			mustReactivateLicense = false;
			gracePeriodLicense = false;

			avm.FirstPageLabel = string.Format(_resources["TrialFirstPageLabel"].ToString() + " " + ProductName);

			// This stays true unless a stored recurrent check date greater than zero is found
			// below.
			avm.FirstActivation = true;

			bool TrialDataAdded = Client.IsTrialDataAdded(avm.Oem);

			// The result is compared with UtilOps.ValidKeyResultEnum values below. A positive
			// value also sends a non-trial license that has no .act or INI file to ErrorLicense.
			int validLicResult = ReadRegistrationInfo();

			avm.TrialPageTitle = string.Format(_resources["TrialPageTitle"].ToString(), ProductName);
			avm.TrialPageDescription = string.Format(_resources["TrialPageLabel"].ToString(), ProductName);

			// A missing .lic file, or a KPV manifest value that differs from MajorVersion, counts
			// as no license for this version. In that case the order of priority is: an invalid
			// hardware key, then the lite edition, then whether trial data exists, then trial
			// expiry.
			if (!File.Exists(actsDir + avm.Oem + ".lic") ||
				UtilOps.GetKey(avm.Oem, "KPV", FileType.Manifest) != MajorVersion) {

				if (validLicResult == (int)UtilOps.ValidKeyResultEnum.InvalidHWIDKey) {
					avm.State = States.BlockedHDWID;
					avm.Edition = string.Empty;
				}
				else
					// Lite licenses do not allow a trial, so they are checked here before the trial states.
					if (avm.IsLiteMagEdition)
				{
					avm.State = States.UnlicensedMagazine;
					TrialButton.Content = buyButtonCaption;
					BuyNowButton.Content = upgradeButtonCaption;
				}
				else if (!TrialDataAdded) {
					avm.State = States.Unknown;
					TrialButton.Content = _resources["StartTrialButton"].ToString();
				}
				else {
					// The result is a bool?, and only an explicit true counts as expired, so both
					// false and null leave the trial available with the continue caption.
					bool? isTrialExpired = Client.IsTrialExpired(avm.Oem);
					if (isTrialExpired == true) {
						avm.State = States.ExpiredOldTrial;
					}
					else {
						avm.State = States.Unknown;
						TrialButton.Content = _resources["ContinueTrialButton"].ToString();
					}
				}
			}
			else {
				// A .lic file for this version exists, so the manifest is read for edition,
				// activation flag, type, count, trial flag and product name before the state is
				// decided.
				avm.Edition = Ops.UtilOps.GetKey(avm.Oem, "KEN", FileType.Manifest);
				avm.HasActivation = Ops.UtilOps.GetKey(avm.Oem, "KOV", FileType.Manifest) == "1";
				avm.LicenseType = (LicenseType)Convert.ToInt32(Ops.UtilOps.GetKey(avm.Oem, "KLT", FileType.Manifest));
				avm.LicenseQuantity = Convert.ToInt32(Ops.UtilOps.GetKey(avm.Oem, "KLC", FileType.Manifest));
				// LicenseType and LicenseQuantity must be set first, because this call reads both.
				SetLicenseMaxQuantityType();

				IsTrial = Ops.UtilOps.GetKey(avm.Oem, "KTR", FileType.Manifest) == "1";
				avm.LicenseProductName = Ops.UtilOps.GetKey(avm.Oem, "KPN", FileType.Manifest);
				avm.InstallId = Ops.UtilOps.GetInstallationUniqueGuid(false);

				// "Standard" is tested before "Lite", so an edition text containing both becomes
				// Standard. Any text containing neither, including an empty one, becomes
				// Professional.
				if (avm.Edition.Contains("Standard"))
					avm.ProductEdition = ProductEdition.Standard;
				else if (avm.Edition.Contains("Lite"))
					avm.ProductEdition = ProductEdition.Lite;
				else
					avm.ProductEdition = ProductEdition.Professional;

				// KBD values 1 and 2 give the computer-based editions; any other value falls back
				// to KBU, where 1 and 2 give the user-based ones. If neither key matches,
				// LicenseEdition keeps whatever value it already had.
				var licenceEdition = Ops.UtilOps.GetKey(avm.Oem, "KBD", FileType.Manifest);

				if (licenceEdition == "1")
					avm.LicenseEdition = LicenseEdition.ComputerFixed;
				else if (licenceEdition == "2")
					avm.LicenseEdition = LicenseEdition.ComputerFloating;
				else {
					licenceEdition = Ops.UtilOps.GetKey(avm.Oem, "KBU", FileType.Manifest);

					if (licenceEdition == "1")
						avm.LicenseEdition = LicenseEdition.UserFixed;
					else if (licenceEdition == "2")
						avm.LicenseEdition = LicenseEdition.UserFloating;
				}

				// A trial has no product key to show; its quantity comes from the trial data
				// instead and is mapped to a quantity type.
				if (!IsTrial) {
					avm.ProductKey = Ops.UtilOps.GetKey(avm.Oem, "KLK", FileType.Manifest);
				}
				else {
					avm.Quantity = Client.GetTrialQuantity(avm.Oem);
					SetSelectedQuantityType();
				}

				// Key-validity results override everything else for an existing license. Only
				// results other than InvalidKey and BlackListedLicenceKey go on to the expiry and
				// activation checks.
				if (validLicResult == (int)UtilOps.ValidKeyResultEnum.InvalidKey) {
					avm.State = States.BlockedKey;
				}
				else if (validLicResult == (int)UtilOps.ValidKeyResultEnum.BlackListedLicenceKey) {
					avm.State = States.BlacklistedLicense;
				}
				else {
					if (IsTrial) {
						avm.ExpirationDate = Client.GetExpirationDate(avm.Oem);
						DateTime expirationDate = Convert.ToDateTime(avm.ExpirationDate);
						// A MinValue expiration date matches neither branch below, so State stays
						// None and the final fallback makes it ErrorLicense.
						if (expirationDate != DateTime.MinValue) {
							TimeSpan ts = expirationDate.Subtract(DateTime.Now);
							// ts.Days counts whole days and drops the remainder, so the calendar
							// day is compared as well. Example: expiring today at 23:00 with now
							// at 10:00 gives 13 hours, Days 0 and the same Day, so the trial
							// counts as expired. Expiring tomorrow at 02:00 with now at 22:00
							// gives 4 hours and Days 0 but a different Day, so the trial is still
							// active.
							if ((ts.Days < 0) || (ts.Days == 0 && expirationDate.Day == DateTime.Now.Day)) {
								avm.HeaderTitle = string.Format(_resources["TrialExpiredTitle"].ToString());
								avm.FirstPageLabel = string.Format(_resources["TrialExpiredFirstPageLabel"].ToString(),
									ProductName, avm.Edition);
								avm.Expired = true;
								// Lite editions get their own magazine states, and the trial and
								// buy buttons are relabelled with the buy and upgrade captions.
								if (avm.IsLiteMagEdition) {
									avm.State = States.UnlicensedMagazine;
									TrialButton.Content = buyButtonCaption;
									BuyNowButton.Content = upgradeButtonCaption;
								}
								else {
									avm.State = States.ExpiredCurrentTrial;
								}
							}
							else if ((ts.Days > 0) || (ts.Days == 0 && expirationDate.Day != DateTime.Now.Day)) {
								if (avm.IsLiteMagEdition) {
									avm.State = States.MagazineWithOtherActiveTrial;
									TrialButton.Content = buyButtonCaption;
									BuyNowButton.Content = upgradeButtonCaption;
								}
								else {
									avm.State = States.ActiveTrial;
								}
								avm.Expired = false;
								avm.HeaderTitle = string.Format(_resources["TrialTitle"].ToString());
							}
						}
					}
					else if (!File.Exists(actsDir + avm.Oem + ".act") &&
						!File.Exists(actsDir + ActivationCodes.INI_FILE_NAME) &&
						validLicResult > 0) {
						avm.State = States.ErrorLicense;
					}
					else if(!UtilOps.ValidBlackListLicense(avm.Oem,null)) {
						avm.State = States.BlacklistedLicense;
					}else {
						// KED is read as a UTC Windows file time, and an empty or null value means
						// no expiry. Example: a time one day in the past gives the difference
						// "-1.00:00:00", whose leading minus marks the license as expired.
						string expTime = UtilOps.GetKey(avm.Oem, "KED", FileType.Manifest);
						if (expTime != null && expTime != string.Empty) {
							DateTime ExpDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(expTime)), DateTimeKind.Utc);
							if (ExpDate.Subtract(DateTime.UtcNow).ToString().StartsWith("-")) {
								avm.Expired = true;
								avm.State = States.ExpiredLicense;
							}
							else {
								avm.Expired = false;
							}
						}
						else {
							avm.Expired = false;
						}

						// This continues only when the expiry check left State at None. A
						// HasActivation of false needs no activation, so the license is simply
						// valid.
						if (avm.State == States.None) {
							if (!avm.HasActivation) {
								avm.State = States.ValidLicense;
							}
							else {
								// With a .act file, the activation data is validated and
								// registration details are read from the license file. Without
								// one, the registry and manual-activation checks below are used.
								if (File.Exists(actsDir + avm.Oem + ".act")) {
									if (UtilOps.ValidActivationLicense(avm.Oem,null)) {
										avm.FirstName =
											Ops.UtilOps.GetKey(avm.Oem, "RegistrationFirstName", FileType.License);
										avm.LastName =
											Ops.UtilOps.GetKey(avm.Oem, "RegistrationLastName", FileType.License);
										avm.Email =
											Ops.UtilOps.GetKey(avm.Oem, "RegistrationEmail", FileType.License);
										avm.Company =
											Ops.UtilOps.GetKey(avm.Oem, "RegistrationCompanyName", FileType.License);
										avm.Comments =
											Ops.UtilOps.GetKey(avm.Oem, "RegistrationComment", FileType.License);
										avm.HdwIDKey = Ops.UtilOps.GetKey(avm.Oem, "HWIDKey", FileType.License);

										// These are kept in fields because SetControlsVisibility
										// uses them to decide whether the reactivate button
										// appears; a missing KRS counts as "0".
										hasReccurentCheck = Ops.UtilOps.GetKey(avm.Oem, "KRC", FileType.Manifest);
										strictReccurentCheck = Ops.UtilOps.GetKey(avm.Oem, "KRS", FileType.Manifest);

										if (string.IsNullOrEmpty(strictReccurentCheck))
											strictReccurentCheck = "0";

										// An empty or "1" KRC enables the recurrent check, and any
										// other value marks the license active with no check date.
										// A stored RecurrentCheck of 0 or less sets no state, so
										// the license ends as ErrorLicense.
										if (hasReccurentCheck == string.Empty || hasReccurentCheck == "1") {
											long rc =
												Convert.ToInt64(
													Ops.UtilOps.GetKey(avm.Oem, "RecurrentCheck", FileType.License));
											if (rc > 0) {
												avm.FirstActivation = false;
												avm.ReccurentCheck =
													DateTime.SpecifyKind(DateTime.FromFileTimeUtc(rc), DateTimeKind.Utc);
												avm.GracePeriod =
													Convert.ToInt32(Ops.UtilOps.GetKey(avm.Oem, "GracePeriod",
														FileType.License));

												// In non-strict mode the dates decide the state: a
												// check date still in the future is active, a date
												// plus GracePeriod days that has already passed must
												// be reactivated, and anything in between is the
												// grace period. Example: a check 10 days ago with
												// GracePeriod 14 gives GracePeriodLicense, while 20
												// days ago gives MustReactivateLicense.
												if (strictReccurentCheck == "0") {
													if (avm.ReccurentCheck.CompareTo(DateTime.Now) > 0) {
														avm.State = States.ActiveLicense;
													}
													else if (avm.ReccurentCheck.AddDays(avm.GracePeriod).CompareTo(DateTime.UtcNow) < 0) {
														avm.State = States.MustReactivateLicense;
													}
													else {
														avm.State = States.GracePeriodLicense;
													}
												}
												else {
													// In strict mode the state stays ActiveLicense and
													// the overdue result goes into the two flags
													// instead. mustReactivateLicense later lets
													// SetControlsVisibility show the load-response
													// button.
													avm.State = States.ActiveLicense;
													if (avm.ReccurentCheck.CompareTo(DateTime.Now) < 0) {
														if (avm.ReccurentCheck.AddDays(avm.GracePeriod).CompareTo(DateTime.UtcNow) < 0) {
															mustReactivateLicense = true;
														}
														else {
															gracePeriodLicense = true;
														}
													}
												}
											}
										}
										else {
											if (avm.IsLiteMagEdition)
												avm.State = States.ActiveLicenseMagazine;
											else
												avm.State = States.ActiveLicense;

											avm.ReccurentCheck = DateTime.MinValue;
										}
									}
									else {
										avm.State = States.ErrorLicense;
									}
								}
								else {
									// Registry registration info supplies the quantity from
									// Prolongations, and in non-strict mode the age of
									// InstallationStart decides the state. Example: 35 days after
									// installation is between 30 and 45 days, giving
									// GracePeriodLicense; after 45 days it gives
									// MustReactivateLicense.
									if (UtilOps.HasRegistrationInfoInRegistry()) {
										if (UtilOps.ValidRegistrationInfoInRegistry(avm.ProductKey)) {
											var strictReccurentCheckNew = UtilOps.GetKey(avm.Oem, "KRS", FileType.Manifest);
											avm.Quantity = Convert.ToInt32(UtilOps.GetRegInfoFromRegistry(RegistrationRegInfo.Prolongations));
											SetSelectedQuantityType();

											if (string.IsNullOrEmpty(strictReccurentCheckNew))
												strictReccurentCheckNew = "0";

											if (strictReccurentCheckNew == "0") {
												try {
													var installationStart = DateTime.FromFileTimeUtc(Convert.ToInt64(Ops.UtilOps.GetRegInfoFromRegistry(RegistrationRegInfo.InstallationStart)));
													if (installationStart.AddDays(45).CompareTo(DateTime.UtcNow) < 0)
														avm.State = States.MustReactivateLicense;
													else if (installationStart.AddDays(30).CompareTo(DateTime.UtcNow) < 0)
														avm.State = States.GracePeriodLicense;
													else
														avm.State = States.ActiveLicense;
												}
												catch {
													// Any exception while reading or converting
													// InstallationStart is reported as ErrorLicense.
													avm.State = States.ErrorLicense;
												}
											}
											else
												avm.State = States.ActiveLicense;
										}
										else {
											avm.State = States.ErrorLicense;
										}
									}

									// When nothing above set a state, a started manual activation
									// is checked by decrypting the Manual value under the Install
									// key and comparing it with the product key. A match 3 days
									// after the start gives LicenseIncomplete, and more than 7
									// days gives GraceExpiredLicenseIncomplete. A MinValue or
									// future start date, a missing key or a mismatch leaves State
									// at None.
									if (avm.State == States.None) {
										var activationDate = Client.GetManualActivationStartDate(avm.Oem);
										if (activationDate != DateTime.MinValue &&
											activationDate.CompareTo(DateTime.Now) < 0) {
											string InstallKey = "SOFTWARE\\Prilaria\\" + ProductName + " " + MajorVersion + "\\Install";
											RegistryKey regKey = Registry.LocalMachine.OpenSubKey(InstallKey);
											if (regKey != null) {
												string manualKey = null;
												try {
													// A missing Manual value makes GetValue return null;
													// the exception from ToString is swallowed, so
													// manualKey stays null.
													manualKey = regKey.GetValue("Manual").ToString();
												}
												catch {
												}

												if (!string.IsNullOrEmpty(manualKey) &&
													NovaCryptUtil.DecryptString(manualKey, NovaCryptUtil.FILE_ENCRYPTION_PASSWORD)
														.Equals(avm.ProductKey)) {
													if (activationDate.AddDays(7).CompareTo(DateTime.Now) < 0) {
														avm.State = States.GraceExpiredLicenseIncomplete;
													}
													else
														avm.State = States.LicenseIncomplete;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// The license product name falls back to ProductName when the manifest gave none.
			activatedProductKey = avm.ProductKey;
			if(string.IsNullOrEmpty(avm.LicenseProductName))
				avm.LicenseProductName = ProductName;

			// This guarantees a displayable state: a path that set nothing, such as a trial with a
			// MinValue expiration date, is shown as a license error.
			if (avm.State == States.None)
				avm.State = States.ErrorLicense;

			if (updateControls)
				UpdateControls();
		}
		
		/// <summary>
		/// Server, Site and SiteAnnual licenses allow unlimited quantity. Any other type is Desktop
		/// for a count of 1 and Server otherwise, so a count of 5, or of 0, gives Server.
		/// </summary>
		private void SetLicenseMaxQuantityType() {
			ActivationViewModel avm = DataContext as ActivationViewModel;

			if (avm.LicenseType == LicenseType.Server)
				avm.MaxQuantityType = LicenseQuantityType.Unlimited;
			else if (avm.LicenseType == LicenseType.Site)
				avm.MaxQuantityType = LicenseQuantityType.Unlimited;
			else if (avm.LicenseType == LicenseType.SiteAnnual)
				avm.MaxQuantityType = LicenseQuantityType.Unlimited;
			else
				avm.MaxQuantityType = avm.LicenseQuantity == 1
					? LicenseQuantityType.Desktop
					: LicenseQuantityType.Server;
		}

		/// <summary>
		/// A quantity of 0 means Unlimited and 1 means Desktop. Any other number, for example 10,
		/// selects Server and sets SelectedServerQuantity to 10.
		/// </summary>
		private void SetSelectedQuantityType() {
			ActivationViewModel avm = DataContext as ActivationViewModel;
			if (avm.Quantity == 0)
				avm.SelectedQuantity = LicenseQuantityType.Unlimited;
			else if (avm.Quantity == 1)
				avm.SelectedQuantity = LicenseQuantityType.Desktop;
			else {
				avm.SelectedQuantity = LicenseQuantityType.Server;
				avm.SelectedServerQuantity = avm.Quantity;
			}
		}

		

		/// <summary>
		/// Visibility is set first, then the license description, then announcements, which resize
		/// LicenseInfoTextBox in trial states.
		/// </summary>
		public void UpdateControls() {
			SetControlsVisibility();

			SetLicenseInfoDescription();

			CheckAnnouncements();
		}

		private void CheckAnnouncements() {
			ActivationViewModel avm = DataContext as ActivationViewModel;

			// Announcements are loaded only for the three trial states; other states leave the
			// browser grid and text box as they are.
			if (avm.State == States.ActiveTrial || avm.State == States.ExpiredCurrentTrial ||
				avm.State == States.ExpiredOldTrial) {
				// daysOfLife is the number of days since the trial expiration plus the KEA
				// manifest value, and stays 0 when KEA is empty. Example: an expiration 3 days ago
				// with KEA "10" gives 13.
				int daysOfLife = 0;
				string daysBeforeUpdate = Ops.UtilOps.GetKey(avm.Oem, "KEA", FileType.Manifest);
				if (daysBeforeUpdate != string.Empty) {
					daysOfLife = DateTime.UtcNow.Subtract(avm.ExpirationDate).Days + Convert.ToInt32(daysBeforeUpdate);
				}

				// The grid is collapsed before Announcements receives it. If ReadAnnouncements
				// returns a host, that host replaces the grid's children, the grid takes the
				// hosted control's height and the text box shrinks to 130; otherwise the text box
				// grows to 320.
				webBrowserGrid.Visibility = Visibility.Collapsed;

				announcements = new Announcements(
					Ops.UtilOps.GetKey(avm.Oem,"KLK",FileType.Manifest), 
					avm.Oem,
					annContext,
					annLink, 
					daysOfLife, 
					false,
					ProductName, 
					0,
					0,
					0,
					Icon,
					webBrowserGrid,
					Ops.AddType.ActivationClient,
					true);

				WindowsFormsHost webBrowserHost = announcements.ReadAnnouncements();

				if (webBrowserHost != null) {
					webBrowserGrid.Children.Clear();
					webBrowserGrid.Children.Add(webBrowserHost);
					webBrowserGrid.Height = webBrowserHost.Child.Height;
					LicenseInfoTextBox.Height = 130;
				}
				else {
					LicenseInfoTextBox.Height = 320;
				}
			}
		}

		/// <summary>
		/// Sets all UI buttons/links visibility to false
		/// </summary>
		public void SetAllVisibility()
		{
			SetVisible(TrialButton, false);
			SetVisible(ChangeTrialButton, false);
			SetVisible(EnterProductKeyButton, false);
			SetVisible(ReactivateButton, false);
			SetVisible(LoadActivationResponseButton, false);
			SetVisible(ActivateOnlineNowButton, false);
			SetVisible(DeactivateButton, false);
			SetVisible(ChangeProductKeyButton, false);
			SetVisible(BuyNowButton, false);
			SetVisible(UninstallButton, false);
			SetVisible(ContactUsButton, false);
			SetVisible(AddExtraLicencesLink, false);
			SetVisible(UpgradeLicencesLink, false);
			SetVisible(BuyMoreLicencesLink, false);
			SetVisible(RegisterOnlineLink, false);
		}

		/// <summary>
		/// Every control is collapsed first, so each branch lists exactly the controls for its
		/// state, and a state with no branch shows none. The branches also rely on
		/// hasReccurentCheck, strictReccurentCheck and mustReactivateLicense from the last
		/// CheckState.
		/// </summary>
		public void SetControlsVisibility() {
			SetAllVisibility();

			ActivationViewModel avm = DataContext as ActivationViewModel;

			if (avm.State == States.Unknown) {
				SetVisible(TrialButton, true);
				SetVisible(EnterProductKeyButton, true);
				SetVisible(BuyNowButton, true);
			}
			else if (avm.State == States.ExpiredOldTrial) {
				SetVisible(EnterProductKeyButton, true);
				SetVisible(BuyNowButton, true);
			}
			else if (avm.State == States.BlockedHDWID) {
				SetVisible(UninstallButton, true);
				SetVisible(ContactUsButton, true);
			}
			else if (avm.State == States.BlockedKey) {
				SetVisible(UninstallButton, true);
				SetVisible(ContactUsButton, true);
				SetVisible(ChangeProductKeyButton, true);
			}
			else if (avm.State == States.ActiveTrial) {
				SetVisible(ChangeTrialButton, true);
				SetVisible(EnterProductKeyButton, true);
				SetVisible(BuyNowButton, true);
			}
			else if (avm.State == States.ExpiredCurrentTrial) {
				SetVisible(EnterProductKeyButton, true);
				SetVisible(BuyNowButton, true);
			}
			else if (avm.State == States.ExpiredLicense) {
				SetVisible(ChangeProductKeyButton, true);
				SetVisible(BuyNowButton, true);
			}
			else if (avm.State == States.BlacklistedLicense) {
				SetVisible(ChangeProductKeyButton, true);
				SetVisible(UninstallButton, true);
				SetVisible(ContactUsButton, true);
			}
			else if (avm.State == States.ActiveLicense) {
				// mustReactivateLicense is only set by an overdue strict recurrent check, which
				// keeps the state ActiveLicense; the load-response button then depends on the
				// reactivation start date not being MinValue.
				if (mustReactivateLicense) {
					//only if can reactivate
					if (Client.GetReactivationStartDate(avm.Oem) != DateTime.MinValue)
						SetVisible(LoadActivationResponseButton, true);
				}

				// Reactivation is offered only with a .act file in the Oem data folder, a KRC
				// other than "0" and a KRS other than "2". The same .act check also controls the
				// online registration link.
				if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
								 "\\Prilaria\\" + ProductName + " " + MajorVersion + "\\" + avm.Oem + "\\" + avm.Oem + ".act") &&
					hasReccurentCheck != "0" && strictReccurentCheck != "2")
					SetVisible(ReactivateButton, true);

				SetVisible(DeactivateButton, true);
				SetVisible(ChangeProductKeyButton, true);
				SetVisible(AddExtraLicencesLink, true);
				SetVisible(UpgradeLicencesLink, true);
				SetVisible(BuyMoreLicencesLink, true);
				if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
								 "\\Prilaria\\" + ProductName + " " + MajorVersion + "\\" + avm.Oem + "\\" + avm.Oem + ".act"))
					SetVisible(RegisterOnlineLink, true);
			}
			else if (avm.State == States.LicenseIncomplete) {
				SetVisible(LoadActivationResponseButton, true);
				SetVisible(ActivateOnlineNowButton, true);
				SetVisible(DeactivateButton, true);
				SetVisible(ChangeProductKeyButton, true);
			}
			else if (avm.State == States.GraceExpiredLicenseIncomplete) {
				SetVisible(LoadActivationResponseButton, true);
				SetVisible(ActivateOnlineNowButton, true);
				SetVisible(DeactivateButton, true);
				SetVisible(ChangeProductKeyButton, true);
			}
			else if (avm.State == States.GracePeriodLicense) {
				SetVisible(ReactivateButton, true);
				SetVisible(DeactivateButton, true);
				SetVisible(ChangeProductKeyButton, true);
			}
			else if (avm.State == States.MustReactivateLicense) {
				SetVisible(ReactivateButton, true);
				SetVisible(DeactivateButton, true);
				SetVisible(ChangeProductKeyButton, true);
			}
			else if (avm.State == States.ErrorLicense) {
				SetVisible(ReactivateButton, true);
				SetVisible(DeactivateButton, true);
				SetVisible(ChangeProductKeyButton, true);
			}
			else if (avm.State == States.ValidLicense) {
				SetVisible(DeactivateButton, true);
				SetVisible(ChangeProductKeyButton, true);
				SetVisible(BuyMoreLicencesLink, true);
				SetVisible(RegisterOnlineLink, true);
			}
			else if (avm.State == States.UnlicensedMagazine) {
				SetVisible(TrialButton, true);
				SetVisible(EnterProductKeyButton, true);
				SetVisible(BuyNowButton, true);
			}
			else if (avm.State == States.MagazineWithOtherActiveTrial) {
				SetVisible(TrialButton, true);
				SetVisible(EnterProductKeyButton, true);
				SetVisible(BuyNowButton, true);
			}
			else if (avm.State == States.ActiveLicenseMagazine) {
				// This follows the ActiveLicense rules, except that mustReactivateLicense is not
				// checked here, so the load-response button never appears.
				if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
								"\\Prilaria\\" + ProductName + " " + MajorVersion + "\\" + avm.Oem + "\\" + avm.Oem + ".act") &&
					hasReccurentCheck != "0" && strictReccurentCheck != "2")
					SetVisible(ReactivateButton, true);

				SetVisible(DeactivateButton, true);
				SetVisible(ChangeProductKeyButton, true);
				SetVisible(AddExtraLicencesLink, true);
				SetVisible(UpgradeLicencesLink, true);
				SetVisible(BuyMoreLicencesLink, true);
				if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
								"\\Prilaria\\" + ProductName + " " + MajorVersion + "\\" + avm.Oem + "\\" + avm.Oem + ".act"))
					SetVisible(RegisterOnlineLink, true);
			}
		}

		/// <summary>
		/// Collapsed, unlike Hidden, also frees the control's layout space.
		/// </summary>
		private void SetVisible(UIElement element, bool isVisible) {
			element.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
