/*
 * Runs the activation window's license flows: online activation, unblocking of license changes,
 * choosing a license file, and manual activation by e-mail or saved file. Every method reads its
 * inputs from the ActivationViewModel bound as DataContext, such as key, OEM, quantity and
 * registration fields. The local license lives at a fixed path under CommonApplicationData ending
 * in <Oem>\<Oem>.lic, and a sibling .act file marks an earlier online activation.
 * GetActivationServiceResponse uses which of these files exist, plus registry checks and flags, to
 * choose between Activate and ChangeActivation, and it records the outcome in the shared fields
 * newKey, shownMessage and error. The manual paths first build a request and deliver it, then call
 * OverwriteLicense and SaveRegDescription so the selected license, start date and registration
 * details persist.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using ActivationClientLibrary;
using CryptUtil;
using CustomControls;
using DeactivationClientLibrary;
using Ops;
using ServiceClient;
using ServiceClient.WAFService;
using Point = System.Windows.Point;
using Telemetry;

namespace ActivationClientLibrary
{
    #region Activation Window

    public partial class MainWindow : IAppData
    {
        #region ACTIVATE

        #region GetActivationServiceResponse

        /// <summary>
        /// Picks one service call from the local state and returns its response string. An act file
        /// plus a matching key leads to Activate(reactivate) or ChangeActivation from the act
        /// file's sticker code; a different key leads to a fresh Activate. With no usable lic state
        /// it also activates. Each call falls back to the HTTP client when the primary client
        /// returns null. The method returns null when both clients return null or when an exception
        /// escapes.
        /// </summary>
        public string GetActivationServiceResponse(string hwdid, string systemDescription, string productVersion)
        {
            // Stays null unless a client returns a value; an exception thrown after a successful
            // call leaves that earlier value in place.
            string result = null;
            try
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: start");
                // The `as` cast yields null when DataContext is some other type; the path line
                // below then throws, and the outer catch returns null without showing a connection
                // error.
                ActivationViewModel viewModel = DataContext as ActivationViewModel;

                // Worked example: ProductName "X", MajorVersion "5" and Oem "abc" give
                // <CommonApplicationData>\...\X 5\abc\abc.lic. The same path formula appears in
                // OverwriteLicense and, without the file name, in SaveRegDescription, so a change
                // here must be made in all three.
                string licFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\" + ProductName + " " + MajorVersion + "\\" + viewModel.Oem + "\\" + viewModel.Oem + ".lic";
                // Drops the four characters ".lic" and appends ".act", so ...\abc\abc.lic becomes
                // ...\abc\abc.act. This relies on the path above always ending in ".lic".
                string actFilePath = licFilePath.Substring(0, licFilePath.Length - 4) + ".act";

                // Built once, before branching, so every service call below sends the same
                // registration data; a null view-model field makes this throw into the outer
                // catch.
                String[] aData = GenerateRegInfo(systemDescription, productVersion);

                // The lic branch is taken only when the lic file exists and either an act file
                // exists or the registry holds registration info that validates against the lic's
                // KLK key. Because || short-circuits, the registry is consulted only when no act
                // file exists.
                if (File.Exists(licFilePath) && (File.Exists(actFilePath) || (UtilOps.HasRegistrationInfoInRegistry() && UtilOps.ValidRegistrationInfoInRegistry(UtilOps.GetKey(viewModel.Oem, ActivationKeyType.KLK)))))
                {
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: there is lic file and a valid condition for activation");

                    // Auto-activation always ends by deleting local files, while the manual branch
                    // below keeps them and instead weighs the Reactivation flag.
                    if (OnlineAutoActivation)
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: we have online autoactivation case");
                        try
                        {
                            // An act file means a prior online activation exists, so its sticker
                            // code is sent as the key being replaced.
                            if (File.Exists(actFilePath))
                            {
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: there was online activation before");
                                // there was online activation , we have new key in lic file, delete previous acttivation and redo it
                                string stickerCode = UtilOps.GetKey(viewModel.Oem, ActivationKeyType.StickerCode, FileType.ACT);

                                result = activationClient.ChangeActivation(stickerCode, viewModel.ProductKey.Trim(),
                                    viewModel.Oem, hwdid, viewModel.Quantity, aData);

                                // The HTTP fallback runs only on a null result; an exception from
                                // the primary client skips it and goes straight to the catch.
                                if (result == null && viewModel.UseHttpConnection)
                                {
                                    result = httpActivationClient.ChangeActivation(stickerCode, viewModel.ProductKey.Trim(),
                                        viewModel.Oem, hwdid, viewModel.Quantity, aData);
                                }
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: after change activation call - delete lic and act");
                                // Deletion runs whether or not result is null; only an exception
                                // from the calls above skips it. The act file is removed before
                                // the lic file.
                                newKey = true;
                                DeleteFile(actFilePath);
                                DeleteFile(licFilePath);
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: after delete lic and act files");
                            }
                            else
                            {
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: there was activation with secret key before");
                                // No act file here, so the outer condition means the registry
                                // registration was valid; a plain Activate with false is sent and
                                // only the lic file is removed.
                                result = activationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                    hwdid, viewModel.Quantity, aData, false);

                                if (result == null && viewModel.UseHttpConnection)
                                {
                                    result = httpActivationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                        hwdid, viewModel.Quantity, aData, false);
                                }

                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: after activate call - delete lic file");
                                //Delete the lic file
                                newKey = true;
                                DeleteFile(licFilePath);
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: after delete lic file");
                            }
                        }
                        catch (Exception ex3)
                        {
                            // This catch pattern repeats in each branch: it stores the message in
                            // error and sets shownMessage before showing the connection dialog, so
                            // other code can tell that a message was already displayed.
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetActivationServiceResponse: error - online autoactivation - " + ex3.Message);
                            shownMessage = true;
                            error = ex3.Message;
                            ShowConnectionError();
                        }
                    }
                    else
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: no autoactivation");
                        //no autoactivation
                        if (File.Exists(actFilePath))
                        {
                            // Reads the key that the earlier online activation used from the act
                            // file.
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: there is act file - get key from it");
                            //there is activation -> get the previous key used for activation
                            string stickerCode = UtilOps.GetKey(viewModel.Oem, ActivationKeyType.StickerCode, FileType.ACT);
                            try
                            {
                                // Compares the KLK value that GetKey returns with no file type
                                // given against the act file's sticker code. Equal values mean the
                                // same key is being used again.
                                if (UtilOps.GetKey(viewModel.Oem, ActivationKeyType.KLK) ==  stickerCode)
                                {
                                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: valid key in lic and act");
                                    // For the same key, Reactivation picks Activate with true and
                                    // leaves newKey false; otherwise ChangeActivation moves the
                                    // activation and sets newKey true.
                                    if (Reactivation)
                                    {
                                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: do reactivation ");
                                        result = activationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                            hwdid, viewModel.Quantity, aData, true);

                                        if (result == null && viewModel.UseHttpConnection)
                                        {
                                            result = httpActivationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                                hwdid, viewModel.Quantity, aData, true);
                                        }

                                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: after activate call");
                                        newKey = false;
                                    }
                                    else
                                    {
                                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: no reactivation , call change activation ");
                                        result = activationClient.ChangeActivation(stickerCode, viewModel.ProductKey.Trim(),
                                            viewModel.Oem, hwdid, viewModel.Quantity, aData);

                                        if (result == null && viewModel.UseHttpConnection)
                                        {
                                            result = httpActivationClient.ChangeActivation(stickerCode, viewModel.ProductKey.Trim(),
                                                viewModel.Oem, hwdid, viewModel.Quantity, aData);
                                        }

                                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse:after change activation call");
                                        newKey = true;
                                    }
                                }
                                else
                                {
                                    // When the keys differ, no change call is made and the new key
                                    // is activated directly with false.
                                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: different key in lic and act - call activate with new key");
                                    result = activationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                        hwdid, viewModel.Quantity, aData, false);

                                    if (result == null && viewModel.UseHttpConnection)
                                    {
                                        result = httpActivationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                            hwdid, viewModel.Quantity, aData, false);
                                    }

                                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: after activate call");
                                    newKey = true;
                                }
                            }
                            catch (Exception ex3)
                            {
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetActivationServiceResponse: error - there is an act file - " + ex3.Message);
                                shownMessage = true;
                                error = ex3.Message;
                                ShowConnectionError();
                            }
                        }
                        else
                        {
                            // In this branch no act file exists and the outer condition held, so
                            // the registry registration was valid; Activate is called with true
                            // and newKey stays false.
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: there is no act file");
                            try
                            {
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: before activate call");
                                result = activationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                    hwdid, viewModel.Quantity, aData, true);

                                if (result == null && viewModel.UseHttpConnection)
                                {
                                    result = httpActivationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                        hwdid, viewModel.Quantity, aData, true);
                                }

                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: after activate call");
                                newKey = false;
                            }
                            catch (Exception ex3)
                            {
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetActivationServiceResponse: error - no act case - " + ex3.Message);
                                shownMessage = true;
                                error = ex3.Message;
                                ShowConnectionError();
                            }
                        }
                    }
                }
                else // no lic file case
                {
                    // Reached when the lic file is missing, or when no act file exists and the
                    // registry check fails; this is treated as a new key activated with false.
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: no lic file - call activate");
                    try
                    {
                        result = activationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                hwdid, viewModel.Quantity, aData, false);

                        if (result == null && viewModel.UseHttpConnection)
                        {
                            result = httpActivationClient.Activate(viewModel.ProductKey.Trim(), viewModel.Oem,
                                hwdid, viewModel.Quantity, aData, false);
                        }

                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetActivationServiceResponse: after activation call");
                        newKey = true;
                    }
                    catch (Exception ex3)
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetActivationServiceResponse: error - no lic case - " + ex3.Message);
                        shownMessage = true;
                        error = ex3.Message;
                        ShowConnectionError();
                    }
                }
            }
            catch(Exception ex)
            {
                // Only logs: unlike the inner catches it sets neither error nor shownMessage and
                // shows no dialog, so the caller just sees null or the last assigned result.
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetActivationServiceResponse: error " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Builds "Name=value" pairs for the service. ExpandEnvironmentVariables replaces %NAME%
        /// tokens in user-entered text, so "%USERNAME%" is sent as the current user's name. A null
        /// field makes it throw ArgumentNullException.
        /// </summary>
        private string[] GenerateRegInfo(string systemDescription, string productVersion)
        {
            ActivationViewModel viewModel = DataContext as ActivationViewModel;
            string[] regInfo = {
                "RegistrationFirstName=" + Environment.ExpandEnvironmentVariables(viewModel.FirstName),
                "RegistrationLastName=" + Environment.ExpandEnvironmentVariables(viewModel.LastName),
                "RegistrationEmail=" + Environment.ExpandEnvironmentVariables(viewModel.Email),
                "RegistrationCompanyName=" + Environment.ExpandEnvironmentVariables(viewModel.Company),
                "RegistrationComments=" + Environment.ExpandEnvironmentVariables(viewModel.Comments),
                "RegistrationSource=" + RegistrationSource,
                "SKU=" + systemDescription,
                "Version=" + productVersion,
                "InstallId=" + UtilOps.GetInstallationUniqueGuid(true)
            };
            return regInfo;
        }
        #endregion
        #endregion

        #region -------------------- UNBLOCK LICENSING --------------

        /// <summary>
        /// If changing activation is not possible, then we try to unblock licensing
        /// </summary>
        private void TryUnblockLicensing()
        {
            // Runs only when changing activation is refused. It asks Client whether unlicensing is
            // allowed and, if not, resets the license change counter when an unexpired end date
            // exists or when a trial has a positive quantity.
            ActivationViewModel viewModel = DataContext as ActivationViewModel;
            // Convert.ToInt32 turns a null key into 0 but throws on non-numeric text, and nothing
            // here catches that.
            int framework = Convert.ToInt32(UtilOps.GetKey(viewModel.Oem, ActivationKeyType.KBD, FileType.LIC, null, true));
            int enterpriseVersion = Convert.ToInt32(UtilOps.GetKey(viewModel.Oem, ActivationKeyType.KBU, FileType.LIC));
            var ownerType = OwnerType.Machine;
            // Worked cases: KBU 1 or 2 with KBD 0 gives User; KBU 2 with KBD 1, or KBU 0, stays
            // Machine.
            if ((enterpriseVersion == 1 || enterpriseVersion == 2) && framework == 0)
            {
                ownerType = OwnerType.User;
            }
            // IsTrial and HasActivation are true only for the exact string "1"; any other value,
            // including null, gives false.
            IsTrial = UtilOps.GetKey(viewModel.Oem, ActivationKeyType.KTR, FileType.LIC) == "1";
            viewModel.HasActivation = (UtilOps.GetKey(viewModel.Oem, ActivationKeyType.KOV, FileType.LIC) == "1") ? true : false;
            viewModel.LicenseType = (LicenseType)Convert.ToInt32(UtilOps.GetKey(viewModel.Oem, ActivationKeyType.KLT, FileType.LIC));
            // int.MaxValue is kept only when reading or converting KCA throws; a null KCA converts
            // to 0 instead.
            int changingAllowed = int.MaxValue;
            try
            {
                changingAllowed = Convert.ToInt32(UtilOps.GetKey(viewModel.Oem, ActivationKeyType.KCA, FileType.LIC));
            }
            catch { }
            // Nothing changes when unlicensing is already allowed.
            if (!Client.IsUnlicensingAllowed(viewModel.Oem, ownerType, changingAllowed))
            {
                // Check if DBA can unblock the licensing.                
                if (!IsTrial)
                {
                    string dbMatched = null;
                    try
                    {
                        // Any read failure is swallowed and leaves dbMatched null, which skips the
                        // unblock attempt.
                        dbMatched = UtilOps.GetKey(viewModel.Oem, ActivationKeyType.KAU, FileType.LIC, null, true);
                    }
                    catch { }
                    if (dbMatched != null && dbMatched != string.Empty)
                    {
                        // The value is parsed as a Windows file time (100-nanosecond ticks since
                        // 1601 UTC). Because && short-circuits, SetUnblockingEndDate runs only
                        // when that moment is still ahead of now, and the counter is reset only if
                        // it also returns true. A non-numeric value throws out of this method.
                        if (DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(dbMatched)), DateTimeKind.Utc).CompareTo(DateTime.Now) > 0 && Client.SetUnblockingEndDate(viewModel.Oem, dbMatched))
                        {
                            Client.ResetLicenceChange(viewModel.Oem);
                            return;
                        }
                    }
                }
                else if (IsTrial && viewModel.Quantity > 0)
                {
                    // Trials skip the date check: any positive quantity resets the counter.
                    Client.ResetLicenceChange(viewModel.Oem);                    
                }
            }
        }
        #endregion

        #region BUY

        /// <summary>
        /// Opens a single-file picker for .lic files, preselecting the current path when that file
        /// still exists; a confirmed choice is stored and parsed through ReadLicenseFilePath.
        /// </summary>
        private void BuyLicBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = DataContext as ActivationViewModel;
            // Display OpenFileDialog for browsing to the .lic file
            var fileBrowserWindow = new System.Windows.Forms.OpenFileDialog();
            fileBrowserWindow.Filter = _resources["LicenseFilter"].ToString() + " (.lic)|*.lic";
            fileBrowserWindow.Multiselect = false;
            if (!string.IsNullOrEmpty(viewModel.LicenseFilePath) && File.Exists(viewModel.LicenseFilePath))
            {
                // Splits at the last backslash. For example, "C:\lic\a.lic" has index 6, giving
                // folder "C:\lic" and file "a.lic". An index of -1 (no backslash) or 0 falls back
                // to the Documents folder.
                int index = viewModel.LicenseFilePath.LastIndexOf("\\");
                if (index > 0)
                {
                    fileBrowserWindow.InitialDirectory = viewModel.LicenseFilePath.Substring(0, index);
                    fileBrowserWindow.FileName = viewModel.LicenseFilePath.Substring(index + 1, viewModel.LicenseFilePath.Length - index - 1);
                }
                else
                {
                    fileBrowserWindow.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    fileBrowserWindow.FileName = string.Empty;
                }
            }
            else
            {
                fileBrowserWindow.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                fileBrowserWindow.FileName = string.Empty;
            }
            // Cancelling leaves LicenseFilePath and every derived field unchanged.
            if (fileBrowserWindow.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // put the browsed file in the textbox
                viewModel.LicenseFilePath = fileBrowserWindow.FileName;

                ReadLicenseFilePath(true);
            }
        }

        /// <summary>
        /// Fills ProductKey, LicenseType and LicenseQuantity from the chosen file's KLK, KLT and
        /// KLC entries. When setQuantity is true and the key differs from the activated one, it
        /// also resets Quantity.
        /// </summary>
        private void ReadLicenseFilePath(bool setQuantity)
        {
            ActivationViewModel viewModel = DataContext as ActivationViewModel;
            if (!string.IsNullOrEmpty(viewModel.LicenseFilePath) && File.Exists(viewModel.LicenseFilePath))
            {
                try
                {
                    viewModel.ProductKey = UtilOps.GetKeyFromCustomPath("KLK", viewModel.LicenseFilePath);
                    viewModel.LicenseType = (LicenseType)Convert.ToInt32(UtilOps.GetKeyFromCustomPath("KLT", viewModel.LicenseFilePath));
                    // Keeps the user's quantity when the file holds the already-activated key;
                    // otherwise ONEDEVICE, SERVER and USERPACK start at 0 and other types at 1.
                    if (setQuantity && activatedProductKey != viewModel.ProductKey)
                    {
                        if (viewModel.LicenseType == LicenseType.ONEDEVICE || viewModel.LicenseType == LicenseType.SERVER || viewModel.LicenseType == LicenseType.USERPACK)
                        {
                            viewModel.Quantity = 0;
                        }
                        else
                        {
                            viewModel.Quantity = 1;
                        }
                    }
                    viewModel.LicenseQuantity = Convert.ToInt32(UtilOps.GetKeyFromCustomPath("KLC", viewModel.LicenseFilePath));
                    // These three setters run only after all values are read, so they see the new
                    // key, type and quantities.
                    SetLicenseMaxQuantityType();
                    SetSelectedQuantityType();
                    SetLicenseFilePathInfo();
                }
                catch (Exception ex3)
                {
                    // Fields assigned before the failure keep their new values. For example, a bad
                    // KLT leaves the new ProductKey set but the old LicenseType and quantity.
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "ReadLicenseFilePath: error reading lic file - " + ex3.Message);
                }
            }
        }
        #endregion

        #region MANUAL ACT
        /// <summary>
        /// Send e-mail request button click
        /// </summary>
        private void SendEmailRequestButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends the activation request through the default mail client, then records the
            // manual activation locally. A null request skips sending, but the local recording
            // below still runs.
            XDocument xDoc = GenerateActivationRequest(true);
            // ProductName is needed for the caption and by the helpers called later, so it is
            // loaded first when empty.
            if (string.IsNullOrEmpty(ProductName))
            {
                LoadCTMData();
            }
            // The request XML is UTF-8 encoded and Base64 encoded so it fits in a mailto body
            // between the BEGIN/END markers.
            if (xDoc != null)
            {
                // Encode content to base 64
                string base64Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(xDoc.ToString()));

                // When content is too large for a mailto link, display warning message
                if (base64Encoded.Length > 1536)
                {
                    // Base64 uses 4 characters per 3 bytes, so 1536 characters covers about 1152
                    // bytes of XML. A larger request shows this error and returns, skipping
                    // OverwriteLicense, the grid switch and the start date.
                    MessageBoxWindow request = new MessageBoxWindow(MessageBoxWindow.MessageType.ERROR, MessageBoxWindow.BoxType.ONE)
                    {
                        MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                        MessageText = _resources["CannotSendEmailError"].ToString()
                    };
                    // A failure setting owner or icon is ignored, so the dialog still shows, just
                    // unparented.
                    try
                    {
                        request.Icon = this.Icon;
                        request.Owner = this;
                        request.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch { };
                    request.ShowDialog();
                    return;
                }
                else
                {
                    // Use email client
                    StringBuilder emailClientInvocation = new StringBuilder();
                    // The URI carries the recipient, a fixed subject and the encoded request
                    // wrapped in the same markers a reader of the e-mail would look for.
                    emailClientInvocation.Append("mailto:")
                    .Append((DataContext as ActivationViewModel).ManualActivationEmail)
                    .Append("?subject=" + "Manual activation request")
                    .Append("&Body=")
                    .Append("-----BEGIN ACTIVATION REQUEST-----\r\n")
                    .Append(base64Encoded)
                    .Append("\r\n-----END ACTIVATION REQUEST-----");
                    // UseShellExecute hands the mailto URI to the system's registered mail
                    // handler; a failure to start is only logged and the flow continues.
                    using (Process exep = new Process())
                    {
                        exep.StartInfo.FileName = emailClientInvocation.ToString();
                        exep.StartInfo.UseShellExecute = true;
                        exep.StartInfo.RedirectStandardOutput = false;
                        try
                        {
                            exep.Start();
                        }
                        catch (Exception ex3)
                        {
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "SendEmailRequestButton_Click: error starting link - " + ex3.Message);
                        }
                    }
                }
            }
            // we can not close the application from here because we will create an error 
            //when the process in StopMonitoring method in ActivationMonitor wil run and the application is closing
            OverwriteLicense();
            // The UI moves from the request step to the next manual step whether or not the mail
            // client opened.
            ManualActivationGrid2.Visibility = Visibility.Collapsed;
            ManualActivationGrid3.Visibility = Visibility.Visible;
     
            // Records the current UTC time as the manual start date, even if OverwriteLicense just
            // recorded one.
            Client.AddStartDate((DataContext as ActivationViewModel).Oem, DateTime.UtcNow.ToString(),StartDateType.ManualActivation);
            // Called with the defaults, so the saved error number is "0" with an empty message.
            SaveRegDescription();
        }

        /// <summary>
        /// Save to file button click
        /// </summary>
        private void SaveRequestButton_Click(object sender, RoutedEventArgs e)
        {
            // Saves the request as an XML file chosen by the user, then does the same local
            // recording as the e-mail path.
            XDocument xDoc = GenerateActivationRequest(false);
            if (xDoc != null)
            {
                // Save to file
                System.Windows.Forms.SaveFileDialog savefile = new System.Windows.Forms.SaveFileDialog();
                savefile.Filter = _resources["ActivationFilter"].ToString() + " (.xml)|*.xml";
                savefile.FileName = "activation-request.xml";
                // Cancelling the dialog leaves the license, UI and start date untouched.
                if (savefile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Save overwrites an existing file at the chosen path.
                    xDoc.Save(savefile.FileName);
                    // we can not close the application from here because we will create an error 
                    // when the process in StopMonitoring method in ActivationMonitor wil run and the application is closing
                    OverwriteLicense();
                    ManualActivationGrid2.Visibility = Visibility.Collapsed;
                    ManualActivationGrid3.Visibility = Visibility.Visible;
                    Client.AddStartDate((DataContext as ActivationViewModel).Oem, DateTime.UtcNow.ToString(), StartDateType.ManualActivation);
                    SaveRegDescription();
                }
            }
        }

        /// <summary>
        /// Writes registration details and the last error into activation.desc, an INI-style file,
        /// under the OEM folder.
        /// </summary>
        private void SaveRegDescription(string errorNr = "0", string errorMsg="")
        {
            if (string.IsNullOrEmpty(ProductName))
            {
                LoadCTMData();
            }
            string infoPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\" + ProductName + " " + MajorVersion + "\\" + (DataContext as ActivationViewModel).Oem + "\\" ;
            // File.Create returns an open stream, so it is closed right away to free the file for
            // IniParser. It throws if the OEM folder does not exist.
            if (!File.Exists(infoPath + "activation.desc"))
            {
                File.Create(infoPath + "activation.desc").Close();
            }
            IniParser ini = new IniParser(infoPath + "activation.desc", true);
            ActivationViewModel activationModel = (DataContext as ActivationViewModel);
            ini.AddSetting("Activation", "RegQuantity", activationModel.Quantity.ToString());
            ini.AddSetting("Activation", "RegFirstName", activationModel.FirstName);
            ini.AddSetting("Activation", "RegLastName", activationModel.LastName);
            ini.AddSetting("Activation", "RegCompany", activationModel.Company);
            ini.AddSetting("Activation", "RegEmail", activationModel.Email);
            ini.AddSetting("Activation", "RegComment", activationModel.Comments);

            ini.AddSetting("Activation", "ActError", errorNr);
            ini.AddSetting("Activation", "ActErrorMsg", errorMsg);
            // Seconds since the Unix epoch, truncated by the int cast; 100.7 seconds after the
            // epoch is written as "100".
            ini.AddSetting("Activation", "ActLastErrDate", ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds).ToString());

            // Settings added above are held in memory until this call writes them to the file.
            ini.SaveSettings();          
        }
        /// <summary>
        /// If license file was selected in buy tab, license file will be overwritten
        /// </summary>
        private void OverwriteLicense()
        {
            // Installs a license picked in the buy tab. It acts only while no act file exists,
            // meaning there is no online activation.
            ActivationViewModel viewModel = DataContext as ActivationViewModel;
            if(string.IsNullOrEmpty(ProductName))
            {
                LoadCTMData();
            }
            string destFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\" + ProductName + " " + MajorVersion + "\\" + (DataContext as ActivationViewModel).Oem + "\\" + (DataContext as ActivationViewModel).Oem + ".lic";
            string actFilePath = destFilePath.Substring(0, destFilePath.Length-4) + ".act";
            // With an empty LicenseFilePath nothing is copied and no start date is set here.
            if (!File.Exists(actFilePath) && viewModel.LicenseFilePath!="")
            {
                // we overwrite the lic file only if it was sent manualy
                if (viewModel.LicenseFilePath != destFilePath)
                {
                    // The third argument allows overwriting the installed lic. The copy is skipped
                    // when the chosen file already is the destination, compared by exact string.
                    File.Copy(viewModel.LicenseFilePath, destFilePath, true);
                }
                //overwrite start date with current date only if there wasn't any start date   
                if (Client.GetManualActivationStartDate((DataContext as ActivationViewModel).Oem) == DateTime.MinValue)
                {
                    // DateTime.MinValue means no manual start date was stored, so an existing
                    // start date is never moved forward.
                    Client.AddStartDate((DataContext as ActivationViewModel).Oem, DateTime.UtcNow.ToString(), StartDateType.ManualActivation);
                    viewModel.ManualActivationStarted = true;
                    // The product key is encrypted with the file-encryption password constant
                    // before it is written to the registry entry "Manual".
                    UtilOps.AddRegistryInfo("Manual", NovaCryptUtil.EncryptString((DataContext as ActivationViewModel).ProductKey, NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));
                }
            }
        }
        #endregion
    }
    #endregion
}
