/*
 * Handles the offline (manual) activation path of the main window. GenerateActivationRequest takes
 * the data in the view model, checks the existing activation file or the chosen license file,
 * verifies the license file's RSA SHA-1 signature with BouncyCastle and builds an XML
 * ActivationRequest; when the request is sent by email it drops optional fields to keep it small.
 * ActivationFileBrowseButton_Click picks a response file. ManualActivationButton_Click reads that
 * file, passes it to ValidManualTime and, if that returns true, sets newKey and calls ActivateApp.
 * ShowConnectionError switches the window to the manual grid after an online failure and, in a
 * forced silent driver run, shows the window once the grace period has run out.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Forms;
using CustomControls; 

using Microsoft.Win32;
using Ops;
using System.Windows.Interop;

using MessageBox = CustomControls.MessageBoxWindow;
using Process = System.Diagnostics.Process;
using System.Security.AccessControl;
using Telemetry;
using System.Security.Authentication;
using ServiceClient;
using System.Security.Cryptography;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        #region Private Methods
        /// <summary>
        /// Returns null after showing a modal error whenever a check fails, so callers must test
        /// for null before saving or sending the document. The sendByEmail flag only affects the
        /// size trimming at the end.
        /// </summary>
        private XDocument GenerateActivationRequest(bool sendByEmail)
        {
            // The as cast is used without a null check, so DataContext must already be an
            // ActivationViewModel when this runs.
            ActivationViewModel viewModel = DataContext as ActivationViewModel;
            // Stays empty on a first activation or when the previous sticker cannot be read, and
            // is then written as an empty OldSticker element.
            string oldSticker = string.Empty;
            
            //Check for Activation folders 
            if (!viewModel.FirstActivation)
            {
                // The path is built from CommonApplicationData, a vendor folder, the product name
                // and major version, and the OEM id twice, for example ...\<ProductName>
                // <MajorVersion>\<Oem>\<Oem>.act.
                string activationFileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\"+ProductName+" "+MajorVersion+ "\\" + viewModel.Oem + "\\" + viewModel.Oem + ".act";

                // Reactivation needs an existing activation file with at least one line when read
                // as UTF-16 (Encoding.Unicode); otherwise the request is not built.
                if (!System.IO.File.Exists(activationFileName) || File.ReadAllLines(activationFileName, Encoding.Unicode) == null || File.ReadAllLines(activationFileName, Encoding.Unicode).Count() == 0)
                {
                    MessageBox invalidActivationFile = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                    {
                        MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                        MessageText = _resources["InvalidActivationFileMessage"].ToString()
                    };
                    // Setting Owner can throw, for example when this window has not been shown
                    // yet, so the empty catch lets the box still appear without being centred on
                    // this window.
                    try
                    {
                        invalidActivationFile.Icon = this.Icon;
                        invalidActivationFile.Owner = this;
                        invalidActivationFile.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch { }
                    invalidActivationFile.ShowDialog();

                    return null;
                }
                try
                {
                    // Any failure while reading the previous sticker code is swallowed, which
                    // leaves oldSticker empty so that the request can still be built.
                    oldSticker = UtilOps.GetKey(viewModel.Oem, "StickerCode", Ops.FileType.Activation, null, false);
                }
                catch
                { }
            }

            //Check for license file path
            if (viewModel.LicenseFilePath == string.Empty && viewModel.FirstActivation)
            {
                // A license file is required only on a first activation. On reactivation an empty
                // path passes this check, and the read below then fails and shows the invalid
                // license file message.
                MessageBox invalidLicenseFileError = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                {
                    MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                    MessageText = _resources["NoLicFileErrorMessage"].ToString()
                };
                try
                {
                    invalidLicenseFileError.Icon = this.Icon;
                    invalidLicenseFileError.Owner = this;
                    invalidLicenseFileError.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch { }
                invalidLicenseFileError.ShowDialog();
                return null;
            }
            // The typed product key is the default sticker. It is replaced by the KLK value from
            // the license file when the signature verifies.
            string key = viewModel.ProductKey.Trim();

            //Read license file content
            string[] contents = null;
            try
            {
                contents = File.ReadAllLines(viewModel.LicenseFilePath, Encoding.Unicode);
                // Only the SLIC#01 marker is accepted, and its 7 characters are cut off so that
                // the rest is plain Base64. A line with no SLIC# prefix, or with another marker
                // such as SLIC#02, is rejected as an invalid license file.
                if (contents[0].StartsWith("SLIC#"))
                {
                    if (contents[0].StartsWith("SLIC#01"))
                    {
                        //skip SLIC#01
                        contents[0] = contents[0].Substring(7);
                    }
                    else
                    {
                        MessageBox invalidLicenseFileError = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                        {
                            MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                            MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                        };
                        try
                        {
                            invalidLicenseFileError.Icon = this.Icon;
                            invalidLicenseFileError.Owner = this;
                            invalidLicenseFileError.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        catch { }
                        invalidLicenseFileError.ShowDialog();
                        return null;
                    }
                }
                else
                {
                    MessageBox invalidLicenseFileError = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                    {
                        MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                        MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                    };
                    try
                    {
                        invalidLicenseFileError.Icon = this.Icon;
                        invalidLicenseFileError.Owner = this;
                        invalidLicenseFileError.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch { }
                    invalidLicenseFileError.ShowDialog();
                    return null;
                }
            }
            catch
            {
                MessageBox invalidLicenseFileError = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                {
                    MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                    MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                };
                try
                {
                    invalidLicenseFileError.Icon = this.Icon;
                    invalidLicenseFileError.Owner = this;
                    invalidLicenseFileError.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch { }
                invalidLicenseFileError.ShowDialog();
                return null;
            }
            // Guards the decoding below against a null or empty line array.
            if (contents == null || contents.Count() == 0)
            {
                MessageBox invalidLicenseFileError = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                {
                    MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                    MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                };
                try
                {
                    invalidLicenseFileError.Icon = this.Icon;
                    invalidLicenseFileError.Owner = this;
                    invalidLicenseFileError.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch { }
                invalidLicenseFileError.ShowDialog();
                return null;
            }

            //Decode license file contents
            string decodedContent = Encoding.UTF8.GetString(Convert.FromBase64String(contents[0]));
            // The payload is Base64-decoded to text and encoded back to UTF-8 bytes. The signature
            // is checked over these bytes, so it must have been made over the UTF-8 form of the
            // decoded text.
            UTF8Encoding encoder = new UTF8Encoding();
            byte[] message = encoder.GetBytes(decodedContent);

            //Decode signature
            byte[] signature = Convert.FromBase64String(contents[1]);

            //Get license file public key
            RsaKeyParameters publicKey = Cryptography.DecodeRSAPublicKey();

            //Verify signature (without the maker's key nothing verifies)
            ISigner signer = SignerUtilities.GetSigner("Sha1WithRSAEncryption");
            // Init(false, ...) puts the signer in verify mode, and the whole message is fed to it
            // in a single BlockUpdate call.
            if (publicKey != null)
            {
                signer.Init(false, publicKey);
                signer.BlockUpdate(message, 0, message.Length);
            }
            // The decoded text is scanned line by line. The first line that starts with KLK gives
            // the sticker: everything after its first '=', trimmed. For example "KLK = ABCD-1234"
            // gives "ABCD-1234". A line "KLK" with no '=' yields "KLK", because IndexOf returns -1
            // and Substring(0) keeps the whole line.
            if (publicKey != null && signer.VerifySignature(signature))
            {
                StringReader reader = new StringReader(decodedContent);

                bool found = false;
                string line = reader.ReadLine();

                while (line != null)
                {
                    if (line.StartsWith("KLK"))
                    {
                        key = line.Substring(line.IndexOf('=') + 1).Trim();
                        found = true;
                        break;
                    }
                    line = reader.ReadLine();
                }
                // A license that verifies but has no KLK line is rejected with the same invalid
                // license file message.
                if (!found)
                {
                    MessageBox invalidLicenseFileError = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                    {
                        MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                        MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                    };
                    try
                    {
                        invalidLicenseFileError.Icon = this.Icon;
                        invalidLicenseFileError.Owner = this;
                        invalidLicenseFileError.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch { }
                    invalidLicenseFileError.ShowDialog();
                    return null;
                }
                
                reader.Close();
            }

            //Generate activation request
            string hardwareId = UtilOps.GetHardwareId();

            // IsReccurentCheck is "0" for a first activation and "1" for a reactivation.
            int reccurent = viewModel.FirstActivation ? 0 : 1;

            // Element names and nesting make up the request format. CanModifyQuantity is always
            // "1", RegistrationName is always empty, and RegistrationSource always names this
            // method.
            XDocument doc = new XDocument(
            new XDeclaration("1.0", "utf-8", "yes"),
            new XElement("ActivationRequest",
                new XElement("Sticker", key),
                new XElement("OEMID", viewModel.Oem),
                new XElement("HWID", hardwareId),
                new XElement("Quantity", viewModel.Quantity.ToString()),
                new XElement("CanModifyQuantity", "1"),
                new XElement("OldSticker", oldSticker),
                    new XElement("RegistrationInfo",
                        new XElement("RegistrationName", ""),
                        new XElement("RegistrationFirstName", viewModel.FirstName),
                        new XElement("RegistrationLastName", viewModel.LastName),
                        new XElement("RegistrationEmail", viewModel.Email),
                        new XElement("RegistrationCompanyName", viewModel.Company),
                        new XElement("RegistrationComments", viewModel.Comments),
                        new XElement("RegistrationSource", "GenerateActivationRequest"),
                        new XElement("SKU", UtilOps.GetSystemDescription()),
                        new XElement("Version", UtilOps.GetProductVersion()),
                        new XElement("InstallId", UtilOps.GetInstallationUniqueGuid(true))),
                new XElement("IsReccurentCheck", reccurent.ToString())
            ));

            // An emailed request is measured as the Base64 length of its UTF-8 XML, with a limit
            // of 1536 characters, which is about 1152 bytes of XML. While it is over the limit,
            // fields are dropped in a fixed order and the length is measured again after each
            // step: first the SKU is replaced by the short system description, then the comments
            // are cleared, then the SKU is emptied. The result can still be over the limit after
            // all three steps.
            if (sendByEmail == true)
            {
                if (Convert.ToBase64String(Encoding.UTF8.GetBytes(doc.ToString())).Length > 1536)
                {
                    doc.Root.Element("RegistrationInfo").Element("SKU").Value = UtilOps.GetShortSystemDescription();
                }

                if (Convert.ToBase64String(Encoding.UTF8.GetBytes(doc.ToString())).Length > 1536)
                {
                    doc.Root.Element("RegistrationInfo").Element("RegistrationComments").Value = string.Empty;
                }

                if (Convert.ToBase64String(Encoding.UTF8.GetBytes(doc.ToString())).Length > 1536)
                {
                    doc.Root.Element("RegistrationInfo").Element("SKU").Value = string.Empty;
                }
            }
            // The document is returned without being saved; the caller decides what to do with it.
            return doc;
        }

        /// <summary>
        /// The UI changes only in three cases: the run is not silent; the run is silent but
        /// ShowError is set; or the run is a silent forced reactivation with ForceSilent and
        /// DriverGUI set.
        /// </summary>
        public void ShowConnectionError()
        {
            if (SilentRun == false || (SilentRun == true && ShowError == true) || (SilentRun == true && ForceReactivation == true && ForceSilent && DriverGUI))
            {
                OnlineActivationGrid3.Visibility = System.Windows.Visibility.Collapsed;
                StateGrid.Visibility = System.Windows.Visibility.Collapsed;
                ManualActivationGrid2.Visibility = System.Windows.Visibility.Visible;
                ActivationViewModel viewModel = DataContext as ActivationViewModel;

                if (SilentRun && ForceReactivation == true && ForceSilent && DriverGUI)
                {
                    // Sets the hasReccurentCheck field from the KRC value in the time-trial store.
                    // An empty value or "1" means the recurrent-check rule below applies.
                    hasReccurentCheck = UtilOps.GetKey(viewModel.Oem, "KRC", Ops.FileType.TimeTrial, null, false);
                    if (hasReccurentCheck == string.Empty || hasReccurentCheck == "1")
                    {
                        // RecurrentCheck is stored as a FILETIME tick count (100-ns units since
                        // 1601 UTC). A value of zero or less skips the grace-period test.
                        long valRecurrentCheck = Convert.ToInt64(UtilOps.GetKey(viewModel.Oem, "RecurrentCheck", FileType.Activation, null, false));
                        if (valRecurrentCheck > 0)
                        {
                            DateTime dt = System.DateTime.SpecifyKind(DateTime.FromFileTimeUtc(valRecurrentCheck), DateTimeKind.Utc);
                            int valGracePeriod = Convert.ToInt32(UtilOps.GetKey(viewModel.Oem, "GracePeriod", FileType.Activation, null, false));
                            // The window is shown modally once the last check time plus
                            // GracePeriod days is earlier than now. For example, a check on the
                            // 1st with a 30-day grace period shows the window from the 31st
                            // onward.
                            if (dt.AddDays(valGracePeriod).CompareTo(DateTime.UtcNow) < 0)
                            {
                                ShowDialog();
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Opens the dialog on the folder and file of the current path when that file exists, and
        /// otherwise on the user's Personal (Documents) folder with no file name.
        /// </summary>
        private void ActivationFileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = DataContext as ActivationViewModel;

            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            // The filter string uses the "label|pattern" form, so only .xml files are listed.
            dialog.Filter = _resources["ActivationFilter"].ToString() + "  (.xml)|*.xml";
            dialog.Multiselect = false;
            if (!String.IsNullOrEmpty(viewModel.ActivationFilePath) && System.IO.File.Exists(viewModel.ActivationFilePath))
            {
                // Splits the path at its last backslash. An index of 0, as in "\file.xml", falls
                // back to the Documents folder.
                int index = viewModel.ActivationFilePath.LastIndexOf("\\");
                if (index > 0)
                {
                    dialog.InitialDirectory = viewModel.ActivationFilePath.Substring(0, index);
                    dialog.FileName = viewModel.ActivationFilePath.Substring(index + 1, viewModel.ActivationFilePath.Length - index - 1);
                }
                else
                {
                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dialog.FileName = string.Empty;
                }
            }
            else
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.FileName = string.Empty;
            }

            // Only OK updates the view model; Cancel leaves the previous path unchanged.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                (DataContext as ActivationViewModel).ActivationFilePath = dialog.FileName;
            }
        }

        /// <summary>
        /// Reads the selected activation response file and, if it is still valid, activates the application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ManualActivationButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first failing check: an empty path, a read error, empty content, or a
            // false result from ValidManualTime.
            ActivationViewModel viewModel = DataContext as ActivationViewModel;

            // A null path passes this check, and File.ReadAllText then throws; the catch below
            // handles that case.
            if (viewModel.ActivationFilePath == string.Empty)
            {
                MessageBox noActivationFileError = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                {
                    MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                    MessageText = _resources["NoActivationFileErrorMessage"].ToString()
                };
                try
                {
                    noActivationFileError.Icon = this.Icon;
                    noActivationFileError.Owner = this;
                    noActivationFileError.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch { }
                noActivationFileError.ShowDialog();
                return;
            }
            string response = null;
            try
            {
                // The response is read as UTF-8 text. A read error and empty content both show the
                // invalid activation file message.
                response = File.ReadAllText(viewModel.ActivationFilePath, Encoding.UTF8);
            }
            catch
            {
                MessageBox invalidActivationFile = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                {
                    MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                    MessageText = _resources["InvalidActivationFileMessage"].ToString()
                };
                try
                {
                    invalidActivationFile.Icon = this.Icon;
                    invalidActivationFile.Owner = this;
                    invalidActivationFile.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch { }
                invalidActivationFile.ShowDialog();
                return;
            }

            if (response == null || response == string.Empty)
            {
                MessageBox invalidActivationFile = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                {
                    MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                    MessageText = _resources["InvalidActivationFileMessage"].ToString()
                };
                try
                {
                    invalidActivationFile.Icon = this.Icon;
                    invalidActivationFile.Owner = this;
                    invalidActivationFile.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch { }
                invalidActivationFile.ShowDialog();
                return;
            }
            //test valabilitate licenta import
            if (!ValidManualTime(viewModel.Oem, response, "ActivateBefore"))
                return;
            else
            {
                // newKey is set before ActivateApp runs. The manual grid is hidden after
                // ActivateApp returns, whatever it did.
                newKey = true;
                ActivateApp(response, true);
                ManualActivationGrid3.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        //primeste statie raspuns si key fisier response (ca param fu folosit), nume cod activare
        private bool ValidManualTime(string oemID, string response, string code)
        {
            // Returns false when the signature fails, when the registry key is missing, when the
            // ActivateBefore time has passed, when now is earlier than the stored ExtraInfo time,
            // or when anything throws. The time checks run only when a verified value for code is
            // found; otherwise the method returns true.
            try
            {
                //Jurnalizare
                if (string.IsNullOrEmpty(ProductName))
                {
                    // LoadCTMData is called when ProductName is empty, before ProductName is used
                    // in the registry path and in the message captions below.
                    LoadCTMData();
                }

                string[] _contents = new string[2];
                XmlDocument doc = new XmlDocument();
                // A null XmlResolver keeps the loader from fetching external DTDs or entities
                // named in the response.
                doc.XmlResolver = null;
                doc.Load(new StringReader(response));
                XmlNodeList nl = doc.GetElementsByTagName("ResponseCode");
                // Only the first ResponseCode element is read. If it is missing, nl[0] is null and
                // the exception is caught below, returning false.
                int responseCode = Convert.ToInt32(nl[0].InnerText);
                string activebefore = string.Empty;
                string _decodedContent = string.Empty;
                if (responseCode == 0)
                {
                    // The first child of the first Activation element is expected to be File and
                    // the second Signature. If either name differs, its slot stays null, and
                    // StartsWith or FromBase64String then throws into the catch.
                    nl = doc.GetElementsByTagName("Activation");
                    if (nl[0].ChildNodes[0].LocalName == "File")
                    {
                        _contents[0] = nl[0].ChildNodes[0].InnerText;
                    }
                    if (nl[0].ChildNodes[1].LocalName == "Signature")
                    {
                        _contents[1] = nl[0].ChildNodes[1].InnerText;
                    }

                    // The payload uses the same SLIC#01 prefix, Base64 encoding and SHA-1 RSA
                    // signature as the license file in GenerateActivationRequest.
                    if (_contents[0].StartsWith("SLIC#"))
                    {
                        if (_contents[0].StartsWith("SLIC#01"))
                        {
                            //skip SLIC#01
                            _contents[0] = _contents[0].Substring(7);
                            _decodedContent = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(_contents[0]));
                            UTF8Encoding x = new UTF8Encoding();
                            byte[] message = x.GetBytes(_decodedContent);
                            //get signature
                            byte[] signature = Convert.FromBase64String(_contents[1]);
                            RsaKeyParameters publicKey = Cryptography.DecodeRSAPublicKey();
                            ISigner signer = SignerUtilities.GetSigner("Sha1WithRSAEncryption");
                            signer.Init(false, publicKey);
                            signer.BlockUpdate(message, 0, message.Length);
                            if (signer.VerifySignature(signature))
                            {
                                StringReader reader = new StringReader(_decodedContent);
                                string line = reader.ReadLine();

                                // The value is taken from the first line that starts with code,
                                // after its first '='. For example,
                                // "ActivateBefore=133000000000000000" gives that number as text.
                                while (line != null)
                                {
                                    if (line.StartsWith(code))
                                    {
                                        activebefore = line.Substring(line.IndexOf('=') + 1).Trim();
                                        break;
                                    }
                                    line = reader.ReadLine();
                                }

                                // After a good signature the method goes on to the registry checks
                                // even if no line matched; in that case activebefore is empty and
                                // the method returns true.
                                reader.Close();

                                //Jurnalizare
                                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ValidManualTime:  reader closed");
                            }
                            else
                            {
                                //Jurnalizare
                                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ValidManualTime:  invalid signature");

                                return false;
                            }
                        }
                        else
                        {
                            //Jurnalizare
                            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ValidManualTime:  License does not have SLIC#01");
                        }
                    }
                    else
                    {
                        //Jurnalizare
                        ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ValidManualTime: License does not have SLIC#0");
                    }
                }

                if (!string.IsNullOrEmpty(activebefore))
                {
                    // The product's Install key is opened under HKLM for reading. If the key is
                    // missing, the method returns false.
                    string _subkey = @"SOFTWARE\Prilaria\" + ProductName + " " + MajorVersion + @"\Install";
                    RegistryKey _regKey = Registry.LocalMachine.OpenSubKey(_subkey);
                    if (_regKey != null)
                    {
                        object registryVal = null;
                        try
                        {
                            // A failed read of ExtraInfo is swallowed and treated the same as a
                            // missing value.
                            registryVal = _regKey.GetValue("ExtraInfo");
                        }
                        catch { }

                        string extraInfo = registryVal as string;
                        DateTime extraTime = DateTime.MinValue;
                        
                        if (!string.IsNullOrEmpty(extraInfo))
                        {
                            // ExtraInfo is decrypted with CryptUtil into a FILETIME tick string,
                            // which is read as a UTC time. A missing or empty value leaves
                            // MinValue, and that skips the second check.
                            extraTime = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(CryptUtil.NovaCryptUtil.DecryptString(extraInfo, CryptUtil.NovaCryptUtil.FILE_ENCRYPTION_PASSWORD))), DateTimeKind.Utc);
                        }
                        // activebefore is a FILETIME tick count. The response is refused once the
                        // current UTC time is later than that instant.
                        if (DateTime.UtcNow > DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(activebefore)), DateTimeKind.Utc))
                        {
                            MessageBox manualActivationFailed = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                            {
                                MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                                MessageText = _resources["ActivateBeforeError"].ToString()
                            };
                            try
                            {
                                manualActivationFailed.Icon = this.Icon;
                                manualActivationFailed.Owner = this;
                                manualActivationFailed.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            }
                            catch { }
                            manualActivationFailed.ShowDialog();
                            return false;

                        }

                        // The response is also refused while the current UTC time is earlier than
                        // the stored ExtraInfo time; that case shows a fixed error text.
                        if (extraTime != DateTime.MinValue && DateTime.UtcNow < extraTime)
                        {
                            MessageBox errorCTM = new MessageBox(MessageBox.MessageType.Error, MessageBox.BoxType.OK)
                            {
                                MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                                MessageText = "Error 999. Please contact support!"
                            };
                            try
                            {
                                errorCTM.Icon = this.Icon;
                                errorCTM.Owner = this;
                                errorCTM.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            }
                            catch { }
                            errorCTM.ShowDialog();
                            return false;
                        }
                        // Both time checks passed, so the response may be used for activation.
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
                
            }
            catch (Exception ex)
            {
                //Jurnalizare
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ValidManualClockBackTime: caught exception with message " + ex.Message);
                // Exceptions are only logged, and no message box is shown, so the user gets no
                // error text on this path.
                return false;
            }
        }
        #endregion
    }
}
