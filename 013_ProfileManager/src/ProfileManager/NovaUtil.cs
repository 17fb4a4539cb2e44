/*
 * Keeps one shared, lazily created instance that connects a licence file, a CTL tree and the WAF
 * service to the profile editor's navigation and preset handling. ApplyLicense verifies the
 * licence and sets Hidden on tree nodes whose features are switched off. GenerateDictionaries then
 * registers each component's GUID, preset type and tab index, and builds crumbs only for nodes
 * left visible, so it should run after ApplyLicense and before any method that reads Views or
 * ComponentGuids. Presets travel as XML rows plus parent/child link rows: the load methods rebuild
 * them into object graphs, typed by the registered component, and SavePreset with ParsePreset
 * flattens graphs back into the same two lists. After resets, a registered window message tells
 * other windows that presets were saved.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using System.Dynamic;
using Org.BouncyCastle.Crypto.Parameters;
using ServiceClient;
using ServiceClient.WAFService;
using Microsoft.Win32;
using CTLUtil;
using Ops;
using ServiceClient.LogService;




namespace ProfileManager
{
    /// <summary>
    /// Reached only through Instance, because the constructor is private, so every caller shares
    /// one set of Views, ComponentGuids, Crumbs, licence dictionaries and cached tree. Several
    /// static methods reach that shared state through Instance as well, for example when they look
    /// up component GUIDs, preset types or crumbs.
    /// </summary>
    class NovaUtil
    {
        #region Vars
            /// <summary>
            /// Message number obtained by name in the constructor; BroadcastSaveMessage sends it
            /// after saves, resets and factory resets.
            /// </summary>
            private uint WM_PROFILE_SAVE;
            /// <summary>
            /// Static, yet assigned in the instance constructor, so it holds 0 until Instance has
            /// been read at least once; any reader that runs before then sees 0, not the registered
            /// number.
            /// </summary>
            public static uint WM_PROFILE_ACTIVE_CHANGED;
            /// <summary>
            /// Created on the first read of Instance and kept for the rest of the process; nothing
            /// here clears it.
            /// </summary>
            private static NovaUtil _instance;
            /// <summary>
            /// Component GUID to its NovaView (preset type, tab index, semantic and crumb). Null
            /// until GenerateDictionaries runs, and replaced with a new dictionary every time it
            /// runs, so Semantic and Crumb values set earlier are dropped.
            /// </summary>
            private Dictionary<Guid, NovaView> _views;
            /// <summary>
            /// Component class to component GUID, filled in step with _views, so code that holds a
            /// component type (ResetDefaults, ResetFactory, RefreshComboBoxContent) can find the
            /// key used in Views.
            /// </summary>
            private Dictionary<Type, Guid> _componentGuids;
            /// <summary>
            /// Root crumb of the navigation tree; GenerateDictionaries assigns it only when the
            /// PROFILE node of the tree is visible, otherwise the previous value stays.
            /// </summary>
            private NovaCrumb _crumbs;
            /// <summary>
            /// Cache behind CTLTree. The Hidden flags that ApplyLicense writes live on these very
            /// node objects, and GenerateDictionaries reads them back through GetSemanticNode,
            /// which is why the licence must be applied to the same cached tree.
            /// </summary>
            private RootNode _ctlTree;
        #endregion

        #region Properties
            /// <summary>
            /// When true, SavePreset stamps saved presets as Administrator-created and makes
            /// default ones public, and LoadPreset hands regenerated vendor children to the
            /// Administrator creator instead of User.
            /// </summary>
            public bool AdminMode { get; set; }
            public bool AllowSaveFolderChange { get; set; }
            public Guid CallerId { get; set; }
            /// <summary>
            /// Returns the live dictionary held by the instance, so an entry added by a caller is
            /// seen by every other user of it.
            /// </summary>
            public Dictionary<Type, Guid> ComponentGuids
            {
                get { return this._componentGuids; }
            }
            public Dictionary<Guid, NovaView> Views
            {
                get { return this._views; }
            }
            public NovaCrumb Crumbs
            {
                get { return this._crumbs; }
            }
            /// <summary>
            /// Loads the tree file on first use and returns the same object afterwards; there is no
            /// reset here, so later changes to the file are not picked up while the process runs. A
            /// failed import surfaces on this first read.
            /// </summary>
            private RootNode CTLTree
            {
                get
                {
                    if (_ctlTree == null)
                    {
                        // Remote mode reads the file straight from FilesPath: with FilesPath
                        // "D:\f" and OEMID "X" the path is "D:\f\X.ctl".
                        if (App.Remote)
                        {
                            _ctlTree = (RootNode)FileOperations.Import(App.FilesPath + "\\" + App.OEMID + ".ctl");
                        }
                        else
                        {
                            // Local mode reads from a subfolder named after the OEMID, appended to
                            // FilesPath with no separator, so FilesPath must end in one: "D:\f\"
                            // with OEMID "X" gives "D:\f\X\X.ctl".
                            _ctlTree = (RootNode)FileOperations.Import(App.FilesPath + App.OEMID + "\\" + App.OEMID + ".ctl");
                        }
                    }
                    return _ctlTree;
                }
            }
        #endregion

        #region Constructor
            /// <summary>
            /// Runs once, from Instance. Both message numbers come from registering a string name,
            /// which lets another process that registers the same string receive the same message
            /// number.
            /// </summary>
            private NovaUtil()
            {            
                // Leaves the tree unloaded so that the first CTLTree read does the file import.
                this._ctlTree = null;
                this.AdminMode = false;
                                  
                // The save message number lives in an instance field, unlike the active-changed
                // one, which is static.
                this.WM_PROFILE_SAVE = MessageHelper.RegisterWindowMessage("WAFPresetSaved");
                WM_PROFILE_ACTIVE_CHANGED = MessageHelper.RegisterWindowMessage("WAFPresetActiveChanged");
            } 
        
        #endregion

        #region Singleton
            /// <summary>
            /// Returns the one shared instance, building it, and so registering both window
            /// messages, on the first read; no lock is taken around the creation.
            /// </summary>
            public static NovaUtil Instance
            {
		        get
		        {
			        // Every later read returns the same object, so state set through it by one
			        // caller is seen by all.
			        if (_instance == null)
				        _instance = new NovaUtil();
			        return _instance;
		        }
	        }  
        #endregion

        #region Window Messages
        /// <summary>
        /// Sends the save notification either to one window or to every top-level window.
        /// App.WindowHandle is expected to hold a decimal window handle as text: "1234" sends only
        /// to window 1234, while "0", a negative number, text that is not a number or a value
        /// beyond the uint range sends nothing at all, because the conversion error is swallowed
        /// and no fallback follows.
        /// </summary>
        public void BroadcastSaveMessage()
        {
            if (App.WindowHandle != null && App.WindowHandle != String.Empty && App.WindowHandle.Length > 0)
            {
                try
                {
                    // Convert.ToUInt32 parses decimal digits in the current culture; a handle
                    // written in hexadecimal would fail here and the message would be dropped.
                    uint handle = Convert.ToUInt32(App.WindowHandle);
                    // A handle that parses to 0 is not sent to, so "0" behaves like an invalid
                    // handle rather than like an empty one.
                    if (handle > 0)
                    {
                        MessageHelper.SendNotifyMessage(handle, WM_PROFILE_SAVE, 0, 0);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // 0xFFFF is the value Win32 uses as the broadcast window handle, so with no handle
                // text every top-level window is notified.
                MessageHelper.SendNotifyMessage((uint)0xFFFF, WM_PROFILE_SAVE, 0, 0);
            }
        }
        /// <summary>
        /// Routes the active-profile-changed message exactly as BroadcastSaveMessage routes the
        /// save message: one window when App.WindowHandle parses to a non-zero uint, nothing when
        /// parsing fails or yields 0, and a broadcast to 0xFFFF when the handle text is missing or
        /// empty.
        /// </summary>
        public void BroadcastChangedActiveMessage()
        {
            if (App.WindowHandle != null && App.WindowHandle != String.Empty && App.WindowHandle.Length > 0)
            {
                try
                {
                    uint handle = Convert.ToUInt32(App.WindowHandle);
                    if (handle > 0)
                    {
                        MessageHelper.SendNotifyMessage(handle, WM_PROFILE_ACTIVE_CHANGED, 0, 0);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                MessageHelper.SendNotifyMessage((uint)0xFFFF, WM_PROFILE_ACTIVE_CHANGED, 0, 0);
            }
        }   
        #endregion

        #region Licensing & CTL Tree
        /// <summary>
        /// Resolves a slash-separated path of node names against the tree, one segment per level:
        /// "a/b" finds the top-level node named a and then its child named b. Any segment without a
        /// match makes the result null. Names are compared with ==, so the match is ordinal and
        /// case-sensitive, unlike the case-insensitive crumb matching in GetCurrentStatePath.
        /// </summary>
        public ContentType GetSemanticNode(string semanticPath)
        {
            // Split always returns at least one element, so the helper never receives an empty
            // path; a trailing slash adds an empty last segment that is then looked up as a node
            // name.
            string[] semanticParts = semanticPath.Split('/');
            Collection<string> lstSemanticParts = new Collection<string>();
            foreach (string ss in semanticParts)
            {
                lstSemanticParts.Add(ss);
            }
            // The parts are copied into a new collection because the helper removes segments as it
            // descends; the caller's string is never touched. Reading CTLTree here triggers the
            // tree load on first use.
            return GetSemanticNodeByPath(lstSemanticParts, this.CTLTree.ContentNode);
        }
        /// <summary>
        /// Takes the first node whose Name equals the head segment, returns it when that was the
        /// last segment, and otherwise removes the head and recurses into that node's children. The
        /// collection passed in is changed in place, so it cannot be reused after the call.
        /// </summary>
        private ContentType GetSemanticNodeByPath(Collection<string> semanticPath, Collection<ContentType> nodes)
        {
            ContentType processed = null;
            foreach (ContentType node in nodes)
            {
                // Only the first match counts; a later sibling with the same name is never
                // reached.
                if (node.Name == semanticPath[0])
                {
                    processed = node;
                    break;
                }
            }
            // Stopping on a miss as well as on the last segment means a path broken at any depth
            // yields null rather than the deepest node found so far.
            if (semanticPath.Count() == 1 || processed == null)
            {
                return processed;
            }
            else
            {
                // Removing the head is what moves the recursion one level down; without it the
                // same segment would be matched again at every level.
                semanticPath.RemoveAt(0);
                return GetSemanticNodeByPath(semanticPath, processed.ContentNode);
            }
        }
        public void ApplyLicense()
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ApplyLicense: Start");
            // A fresh dictionary on each call, so features from an earlier call never carry over;
            // Hidden flags already set on the cached tree do stay, because nothing clears them.
            LicenseFeatures = new Dictionary<int, bool>();

            string[] lines;
            // Same folder layout as CTLTree, with the .lic extension instead of .ctl.
            if (App.Remote)
            {
                lines = System.IO.File.ReadAllLines(App.FilesPath + "\\" + App.OEMID + ".lic", Encoding.Unicode);
            }
            else
            {
                lines = System.IO.File.ReadAllLines(App.FilesPath + App.OEMID + "\\" + App.OEMID + ".lic", Encoding.Unicode);
            }
            // Codes maps key names found in the licence to numeric feature ids; keys it does not
            // contain are ignored below.
            Codes = new FeaturesCodes();
            bool inList = false;
            // Two prefix tests give two log messages: text with no SLIC# header at all, and a
            // SLIC# header of a version other than 01.
            if (lines[0].StartsWith("SLIC#"))
            {
                if (lines[0].StartsWith("SLIC#01"))
                {
                    // Drops the seven prefix characters, leaving only the Base64 body of the
                    // licence text.
                    lines[0] = lines[0].Substring(7);
                    // The signed bytes are the UTF-8 encoding of the decoded text, so decoding and
                    // re-encoding must reproduce the original bytes; invalid UTF-8 would be
                    // replaced by U+FFFD during decoding, changing the bytes so that verification
                    // fails.
                    string dataEncoded = Encoding.UTF8.GetString(Convert.FromBase64String(lines[0]));
                    byte[] data = new UTF8Encoding().GetBytes(dataEncoded);
                    byte[] signature = Convert.FromBase64String(lines[1]);

                    // The signature must be a SHA-1 RSA signature over exactly those bytes,
                    // checked against the key that Cryptography.DecodeRSAPublicKey returns.
                    RsaKeyParameters publicKey = Cryptography.DecodeRSAPublicKey();
                    ISigner sig = SignerUtilities.GetSigner("Sha1WithRSAEncryption");
                    // Without the maker's key no licence verifies.
                    if (publicKey != null)
                    {
                        // false puts the BouncyCastle signer into verification mode; the whole
                        // data block is then fed to it in one call.
                        sig.Init(false, publicKey);
                        sig.BlockUpdate(data, 0, data.Length);
                    }
                    // The short-circuit test keeps VerifySignature from running on a signer that
                    // was never initialised when the key is missing.
                    if (publicKey != null && sig.VerifySignature(signature))
                    {
                        // Splits on "\n" only, so CRLF text leaves a trailing "\r" on each line;
                        // the Trim calls below strip it from keys and values, and the [List] test
                        // uses Contains, which ignores it.
                        lines = dataEncoded.Split(new string[] { "\n" }, StringSplitOptions.None);
                        foreach (string iter in lines)
                        {
                            // Every line before the one containing [List] is skipped; from that
                            // line on, each line is read as a key=value entry, and no later
                            // section header ends the list.
                            if (!inList)
                            {
                                if (iter.Contains("[List]"))
                                {
                                    inList = true;
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Empty lines and lines starting with ';' are skipped as
                                    // comments; a line holding only "\r" is not empty and falls
                                    // through to the try, where it fails harmlessly.
                                    if (iter != null && iter != String.Empty && iter[0] != ';')
                                    {
                                        // Example: "KeyA = 1\r" splits into "KeyA " and " 1\r";
                                        // after trimming, the key is mapped to its numeric id
                                        // through Codes, and 1 becomes true while 0 or any other
                                        // number becomes false. A line without '=', a value that
                                        // is not a number, or a key seen a second time throws
                                        // inside this try and is skipped, so for a repeated key
                                        // the first entry wins.
                                        string[] division = iter.Split('=');
                                        string key = division[0].Trim();
                                        if (Codes.featuresCodes.ContainsKey(key))
                                        {
                                            int newKey = Convert.ToInt32(Codes.featuresCodes[division[0].Trim()]);
                                            bool value = Convert.ToInt32(division[1].Trim()) == 1 ? true : false;
                                            // Dictionary.Add, not the indexer, is what makes a
                                            // duplicate feature id throw instead of overwriting
                                            // the first value.
                                            LicenseFeatures.Add(newKey, value);
                                        }
                                    }
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                    else
                    {
                        // A bad signature or a missing key leaves LicenseFeatures empty; the
                        // message box blocks until it is dismissed, after which the tree pass runs
                        // and hides nothing.
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ApplyLicense: Invalid License file signature");
                        MessageBox.Show(App._resources["InvalidOEMID"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                {
                    // Reached for a SLIC# header of any other version; the body is never decoded
                    // in that case.
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ApplyLicense: Invalid License file version (content does not starts with SLIC#01)");
                    MessageBox.Show(App._resources["InvalidOEMID"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ApplyLicense: Invalid License file version (content does not starts with SLIC#)");
                MessageBox.Show(App._resources["InvalidOEMID"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Runs on every path through the method that does not throw; with an empty dictionary
            // it leaves every node as it was.
            ApplyFeaturesOnCTLTree(this.CTLTree.ContentNode, LicenseFeatures);
        }  
        /// <summary>
        /// Asks the service whether the password is the admin password for this OEMID. Service
        /// errors are not caught and reach the caller.
        /// </summary>
        public static bool CheckPassword(string password)
        {
            WAFServiceContract client;
            // When App.Port holds text, the client uses the named endpoint configuration with
            // App.RemoteAddress as its address; otherwise the address configured for that endpoint
            // is used. Every service call in this class repeats this choice and builds a new
            // client per call.
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckPassword: before checking password");
            // The service receives the output of Cryptography.SHA1Hash together with the OEMID,
            // not the typed text.
            bool result = client.CheckAdminPassword(Cryptography.SHA1Hash(password), App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckPassword: after checking password");
            return result;
        }
        /// <summary>
        /// Returns the admin password value the service holds for this OEMID exactly as the service
        /// sends it; service errors reach the caller.
        /// </summary>
        public static string GetPassword()
        {
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPassword: before getting password.");
            // No log line follows the call, so a failure shows only the trace written before it.
            return client.GetAdminPassword(App.OEMID);
        }
        /// <summary>
        /// Asks the service to reset the current Windows user's presets, passing usedPresetsList
        /// through unchanged, then moves the interface back to the profile page and announces a
        /// save. The follow-up steps look up the profile component in ComponentGuids, so
        /// GenerateDictionaries must have run; a missing entry throws after the reset has already
        /// been done on the service.
        /// </summary>
        public static void ResetDefaults(Collection<string> usedPresetsList)
        {
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            // The user is identified by domain and name only; Id is Guid.Empty, which the logs
            // below print as all zeros.
            ServiceClient.WAFService.User user = new ServiceClient.WAFService.User
            {
                Domain = System.Environment.UserDomainName,
                Name = System.Environment.UserName,
                Id = Guid.Empty
            };
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ResetDefaults: before reset defaults for user: " + user.Id.ToString() + " and presetsList: " + (usedPresetsList == null ? null : usedPresetsList.ToString()));
            // Service errors propagate, and the navigation and broadcast below then do not happen.
            client.ResetDefaults(user, usedPresetsList, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ResetDefaults: after reset defaults for user: " + user.Id.ToString() + " and presetsList: " + (usedPresetsList == null ? null : usedPresetsList.ToString()));
            // Jumps to the profile component at the path PROFILE + "/", the same path form
            // RefreshComboBoxContent passes, then brings the crumb bar to that path so both show
            // the same place.
            NovaStateMachine.Instance.Jump(NovaUtil.Instance.ComponentGuids[typeof(NovaPDFComponent.NovaProfileComponentNamespace.NovaProfileComponent)], WAFramework.Semantics.PROFILE + "/");
            NovaStateMachine.Instance.UpdateBreadCrumb(WAFramework.Semantics.PROFILE + "/");
            // The save broadcast goes out only after the reset and navigation succeeded, so
            // listeners reload state that is already reset.
            NovaUtil.Instance.BroadcastSaveMessage();
        }       
        /// <summary>
        /// Sends the current domain and user name to the service and returns its list of presets
        /// used by other users as is; the result has the type ResetDefaults accepts.
        /// </summary>
        public static Collection<string> GetPresetsUsedByOtherUsers()
        {
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            return client.GetPresetsUsedByOtherUsers(new ServiceClient.WAFService.User
            {
                Domain = Environment.UserDomainName,
                Name = Environment.UserName,
                Id = Guid.Empty
            }, App.OEMID);
        }        
        /// <summary>
        /// Factory reset for this OEMID, with true passed as the service's second argument,
        /// followed by the same return to the profile page and save broadcast as ResetDefaults.
        /// </summary>
        public static void ResetFactory()
        {
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            // A service failure here propagates, skipping the navigation and the broadcast.
            client.ResetFactory(App.OEMID, true);
            NovaStateMachine.Instance.Jump(NovaUtil.Instance.ComponentGuids[typeof(NovaPDFComponent.NovaProfileComponentNamespace.NovaProfileComponent)], WAFramework.Semantics.PROFILE + "/");
            NovaStateMachine.Instance.UpdateBreadCrumb(WAFramework.Semantics.PROFILE + "/");
            NovaUtil.Instance.BroadcastSaveMessage();
        }
        #endregion

        #region Dictionaries
        /// <summary>
        /// Set by ApplyLicense; maps licence key names to the numeric feature ids stored in
        /// LicenseFeatures.
        /// </summary>
        public FeaturesCodes Codes;
        /// <summary>
        /// Feature id to enabled flag from the last ApplyLicense call; null before the first call.
        /// Ids missing from it count as enabled in ApplyFeaturesOnCTLTree.
        /// </summary>
        public Dictionary<int, bool> LicenseFeatures;

        /// <summary>
        /// Walks the tree depth-first, children before their parent, and sets Hidden on any node
        /// whose Feature is in the dictionary with the value false. It never clears Hidden, so a
        /// feature switched back on stays hidden while the cached tree lives. Each recursion level
        /// has its own try: an exception is logged at the level where it occurs and skips that
        /// level's remaining siblings, while the caller carries on with its own next node.
        /// </summary>
        private void ApplyFeaturesOnCTLTree(Collection<ContentType> nodes, Dictionary<int, bool> features)
        {
            try
            {
                foreach (ContentType node in nodes)
                { 
                    // Recursing first means a hidden parent still has its children checked; hiding
                    // a parent does not hide its children.
                    ApplyFeaturesOnCTLTree(node.ContentNode, features);
                    // Example: with {5: false, 7: true}, a node with Feature 5 is hidden, while
                    // nodes with Feature 7 or with a feature not in the dictionary keep their
                    // current flag.
                    if (features.ContainsKey(node.Feature) && !features[node.Feature])
                    {
                        node.Hidden = true;
                    }      
                }
            }
            catch (Exception ex)
            {
                // A null dictionary, for example before ApplyLicense has run, ends up here as an
                // error on the first node.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ApplyFeaturesOnCTLTree: Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Generates the dictionaries of components and presets.
        /// Views - for tab index mapping; 
        /// Components - for component guid getting
        /// </summary>
        public void GenerateDictionaries()
        {
            // Each component below follows one pattern: create it, map its class to its GUID, and
            // register a NovaView with its preset type and tab index. The 32 tabbed components get
            // indices 0 to 31; the four in the Tree region get -1 to -4 and a null GuiHandler. A
            // repeated GUID or class makes Add throw, and the catch at the end logs it and skips
            // everything after, including the whole crumb tree.
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateDictionaries: Start");
            try
            {
                // Both dictionaries start empty on every call, so calling this twice rebuilds all
                // entries rather than adding to them.
                this._views = new Dictionary<Guid, NovaView>();
                this._componentGuids = new Dictionary<Type, Guid>();

                NovaPDFComponent.NovaProfileComponentNamespace.NovaProfileComponent general =
                    new NovaPDFComponent.NovaProfileComponentNamespace.NovaProfileComponent();
                // Class keys let ResetDefaults, ResetFactory and RefreshComboBoxContent find a
                // component's GUID from its type without holding an instance.
                this.ComponentGuids.Add(typeof(NovaPDFComponent.NovaProfileComponentNamespace.NovaProfileComponent), general.GUID);
                // Tab index 0 belongs to the general profile component, whose GUID also becomes
                // the Component of the root crumb further down.
                this.Views.Add(general.GUID, new NovaView()
                {
                    PresetType = general.GetPresetType(),
                    TabIndex = 0
                });

                NovaPDFComponent.BordersComponentNamespace.BordersComponent borders =
                  new NovaPDFComponent.BordersComponentNamespace.BordersComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.BordersComponentNamespace.BordersComponent), borders.GUID);
                this.Views.Add(borders.GUID, new NovaView()
                {
                    PresetType = borders.GetPresetType(),
                    TabIndex = 1
                });

                NovaPDFComponent.LinksComponentNamespace.LinksComponent links =
                    new NovaPDFComponent.LinksComponentNamespace.LinksComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.LinksComponentNamespace.LinksComponent), links.GUID);
                this.Views.Add(links.GUID, new NovaView()
                {
                    PresetType = links.GetPresetType(),
                    TabIndex = 2
                });

                NovaPDFComponent.AdvancedOptionsComponentNamespace.AdvancedOptionsComponent advanced =
                    new NovaPDFComponent.AdvancedOptionsComponentNamespace.AdvancedOptionsComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.AdvancedOptionsComponentNamespace.AdvancedOptionsComponent), advanced.GUID);
                this.Views.Add(advanced.GUID, new NovaView()
                {
                    PresetType = advanced.GetPresetType(),
                    TabIndex = 3
                });

                NovaPDFComponent.AfterSaveActionComponentNamespace.AfterSaveActionComponent afterSaveAction =
                    new NovaPDFComponent.AfterSaveActionComponentNamespace.AfterSaveActionComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.AfterSaveActionComponentNamespace.AfterSaveActionComponent), afterSaveAction.GUID);
                this.Views.Add(afterSaveAction.GUID, new NovaView()
                {
                    PresetType = afterSaveAction.GetPresetType(),
                    TabIndex = 4
                });

                NovaPDFComponent.BookmarksComponentNamespace.BookmarksComponent bookmarks =
                    new NovaPDFComponent.BookmarksComponentNamespace.BookmarksComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.BookmarksComponentNamespace.BookmarksComponent), bookmarks.GUID);
                this.Views.Add(bookmarks.GUID, new NovaView()
                {
                    PresetType = bookmarks.GetPresetType(),
                    TabIndex = 5
                });

                NovaPDFComponent.ContentCompressionComponentNamespace.ContentCompressionComponent contentCompression =
                    new NovaPDFComponent.ContentCompressionComponentNamespace.ContentCompressionComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.ContentCompressionComponentNamespace.ContentCompressionComponent), contentCompression.GUID);
                this.Views.Add(contentCompression.GUID, new NovaView()
                {
                    PresetType = contentCompression.GetPresetType(),
                    TabIndex = 6
                });

                NovaPDFComponent.DocumentInfoComponentNamespace.DocumentInfoComponent documentInfo =
                    new NovaPDFComponent.DocumentInfoComponentNamespace.DocumentInfoComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.DocumentInfoComponentNamespace.DocumentInfoComponent), documentInfo.GUID);
                this.Views.Add(documentInfo.GUID, new NovaView()
                {
                    PresetType = documentInfo.GetPresetType(),
                    TabIndex = 7
                });

                NovaPDFComponent.FontsComponentNamespace.FontsComponent fonts =
                    new NovaPDFComponent.FontsComponentNamespace.FontsComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.FontsComponentNamespace.FontsComponent), fonts.GUID);
                this.Views.Add(fonts.GUID, new NovaView()
                {
                    PresetType = fonts.GetPresetType(),
                    TabIndex = 8
                });

                NovaPDFComponent.ImageConversionComponentNamespace.ImageConversionComponent imageConversion =
                    new NovaPDFComponent.ImageConversionComponentNamespace.ImageConversionComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.ImageConversionComponentNamespace.ImageConversionComponent), imageConversion.GUID);
                this.Views.Add(imageConversion.GUID, new NovaView()
                {
                    PresetType = imageConversion.GetPresetType(),
                    TabIndex = 9
                });

                NovaPDFComponent.ImageDownsamplingComponentNamespace.ImageDownsamplingComponent imageDownsampling =
                    new NovaPDFComponent.ImageDownsamplingComponentNamespace.ImageDownsamplingComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.ImageDownsamplingComponentNamespace.ImageDownsamplingComponent), imageDownsampling.GUID);
                this.Views.Add(imageDownsampling.GUID, new NovaView()
                {
                    PresetType = imageDownsampling.GetPresetType(),
                    TabIndex = 10
                });

                NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksComponent imageWatermark =
                    new NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksComponent), imageWatermark.GUID);
                this.Views.Add(imageWatermark.GUID, new NovaView()
                {
                    PresetType = imageWatermark.GetPresetType(),
                    TabIndex = 11
                });

                NovaPDFComponent.OverlaysComponentNamespace.OverlaysComponent overlays =
                    new NovaPDFComponent.OverlaysComponentNamespace.OverlaysComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.OverlaysComponentNamespace.OverlaysComponent), overlays.GUID);
                this.Views.Add(overlays.GUID, new NovaView()
                {
                    PresetType = overlays.GetPresetType(),
                    TabIndex = 12
                });

                NovaPDFComponent.SaveOptionsComponentNamespace.SaveOptionsComponent saveOptions =
                    new NovaPDFComponent.SaveOptionsComponentNamespace.SaveOptionsComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.SaveOptionsComponentNamespace.SaveOptionsComponent), saveOptions.GUID);
                this.Views.Add(saveOptions.GUID, new NovaView()
                {
                    PresetType = saveOptions.GetPresetType(),
                    TabIndex = 13
                });

                NovaPDFComponent.SecurityComponentNamespace.SecurityComponent security =
                    new NovaPDFComponent.SecurityComponentNamespace.SecurityComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.SecurityComponentNamespace.SecurityComponent), security.GUID);
                this.Views.Add(security.GUID, new NovaView()
                {
                    PresetType = security.GetPresetType(),
                    TabIndex = 14
                });

                NovaPDFComponent.SignaturesComponentNamespace.SignaturesComponent signature =
                    new NovaPDFComponent.SignaturesComponentNamespace.SignaturesComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.SignaturesComponentNamespace.SignaturesComponent), signature.GUID);
                this.Views.Add(signature.GUID, new NovaView()
                {
                    PresetType = signature.GetPresetType(),
                    TabIndex = 15
                });

                NovaPDFComponent.TextWatermarksComponentNamespace.TextWatermarksComponent textWatermark =
                    new NovaPDFComponent.TextWatermarksComponentNamespace.TextWatermarksComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.TextWatermarksComponentNamespace.TextWatermarksComponent), textWatermark.GUID);
                this.Views.Add(textWatermark.GUID, new NovaView()
                {
                    PresetType = textWatermark.GetPresetType(),
                    TabIndex = 16
                });

                NovaPDFComponent.ViewerOptionsComponentNamespace.ViewerOptionsComponent viewerOptions =
                    new NovaPDFComponent.ViewerOptionsComponentNamespace.ViewerOptionsComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.ViewerOptionsComponentNamespace.ViewerOptionsComponent), viewerOptions.GUID);
                this.Views.Add(viewerOptions.GUID, new NovaView()
                {
                    PresetType = viewerOptions.GetPresetType(),
                    TabIndex = 17
                });

                NovaPDFComponent.AfterSaveCopyComponentNamespace.AfterSaveCopyComponent copy =
                    new NovaPDFComponent.AfterSaveCopyComponentNamespace.AfterSaveCopyComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.AfterSaveCopyComponentNamespace.AfterSaveCopyComponent), copy.GUID);
                this.Views.Add(copy.GUID, new NovaView()
                {
                    PresetType = copy.GetPresetType(),
                    TabIndex = 18
                });

                NovaPDFComponent.AfterSaveDeleteComponentNamespace.AfterSaveDeleteComponent delete =
                    new NovaPDFComponent.AfterSaveDeleteComponentNamespace.AfterSaveDeleteComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.AfterSaveDeleteComponentNamespace.AfterSaveDeleteComponent), delete.GUID);
                this.Views.Add(delete.GUID, new NovaView()
                {
                    PresetType = delete.GetPresetType(),
                    TabIndex = 19
                });

                NovaPDFComponent.EmailMapiComponentNamespace.EmailMapiComponent mapi =
                    new NovaPDFComponent.EmailMapiComponentNamespace.EmailMapiComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.EmailMapiComponentNamespace.EmailMapiComponent), mapi.GUID);
                this.Views.Add(mapi.GUID, new NovaView()
                {
                    PresetType = mapi.GetPresetType(),
                    TabIndex = 20
                });

                NovaPDFComponent.EmailSmtpComponentNamespace.EmailSmtpComponent smtp =
                    new NovaPDFComponent.EmailSmtpComponentNamespace.EmailSmtpComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.EmailSmtpComponentNamespace.EmailSmtpComponent), smtp.GUID);
                this.Views.Add(smtp.GUID, new NovaView()
                {
                    PresetType = smtp.GetPresetType(),
                    TabIndex = 21
                });

                NovaPDFComponent.OpenViewerComponentNamespace.OpenViewerComponent open =
                    new NovaPDFComponent.OpenViewerComponentNamespace.OpenViewerComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.OpenViewerComponentNamespace.OpenViewerComponent), open.GUID);
                this.Views.Add(open.GUID, new NovaView()
                {
                    PresetType = open.GetPresetType(),
                    TabIndex = 22
                });

                NovaPDFComponent.FTPComponentNamespace.FTPComponent FTP = new NovaPDFComponent.FTPComponentNamespace.FTPComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.FTPComponentNamespace.FTPComponent), FTP.GUID);
                this.Views.Add(FTP.GUID, new NovaView()
                {
                    PresetType = FTP.GetPresetType(),
                    TabIndex = 23
                });

                NovaPDFComponent.SFTPComponentNamespace.SFTPComponent SFTP = new NovaPDFComponent.SFTPComponentNamespace.SFTPComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.SFTPComponentNamespace.SFTPComponent), SFTP.GUID);
                this.Views.Add(SFTP.GUID, new NovaView()
                {
                    PresetType = SFTP.GetPresetType(),
                    TabIndex = 24
                });

                NovaPDFComponent.DocumentRightsComponentNamespace.DocumentRightsComponent documentRights =
                    new NovaPDFComponent.DocumentRightsComponentNamespace.DocumentRightsComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.DocumentRightsComponentNamespace.DocumentRightsComponent), documentRights.GUID);
                this.Views.Add(documentRights.GUID, new NovaView()
                {
                    PresetType = documentRights.GetPresetType(),
                    TabIndex = 25
                });

                NovaPDFComponent.MergeComponentNamespace.MergeComponent merge = new NovaPDFComponent.MergeComponentNamespace.MergeComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.MergeComponentNamespace.MergeComponent), merge.GUID);
                this.Views.Add(merge.GUID, new NovaView()
                {
                    PresetType = merge.GetPresetType(),
                    TabIndex = 26
                });

                NovaPDFComponent.MetadataComponentNamespace.MetadataComponent metadata =
                    new NovaPDFComponent.MetadataComponentNamespace.MetadataComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.MetadataComponentNamespace.MetadataComponent), metadata.GUID);
                this.Views.Add(metadata.GUID, new NovaView()
                {
                    PresetType = metadata.GetPresetType(),
                    TabIndex = 27
                });

                NovaPDFComponent.SaveRulesComponentNamespace.SaveRulesComponent saveRules =
                    new NovaPDFComponent.SaveRulesComponentNamespace.SaveRulesComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.SaveRulesComponentNamespace.SaveRulesComponent), saveRules.GUID);
                this.Views.Add(saveRules.GUID, new NovaView()
                {
                    PresetType = saveRules.GetPresetType(),
                    TabIndex = 28
                });

                NovaPDFComponent.UserTagsComponentNamespace.UserTagsComponent userTags =
                    new NovaPDFComponent.UserTagsComponentNamespace.UserTagsComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.UserTagsComponentNamespace.UserTagsComponent), userTags.GUID);
                this.Views.Add(userTags.GUID, new NovaView()
                {
                    PresetType = userTags.GetPresetType(),
                    TabIndex = 29
                });

                NovaPDFComponent.EmailOutlookComponentNamespace.EmailOutlookComponent outlook =
                    new NovaPDFComponent.EmailOutlookComponentNamespace.EmailOutlookComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.EmailOutlookComponentNamespace.EmailOutlookComponent), outlook.GUID);
                this.Views.Add(outlook.GUID, new NovaView()
                {
                    PresetType = outlook.GetPresetType(),
                    TabIndex = 30
                });

                NovaPDFComponent.EmailOAuthComponentNamespace.EmailOAuthComponent oauth =
                   new NovaPDFComponent.EmailOAuthComponentNamespace.EmailOAuthComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.EmailOAuthComponentNamespace.EmailOAuthComponent), oauth.GUID);
                this.Views.Add(oauth.GUID, new NovaView()
                {
                    PresetType = oauth.GetPresetType(),
                    TabIndex = 31
                });

                #region Tree
                // The four tree components get negative indices, so they cannot collide with the 0
                // to 31 tab indices; their crumbs are built at the end, with Layout nested under
                // Content and Action under the generate crumb.
                NovaPDFComponent.LayoutComponentNamespace.LayoutComponent layout = new NovaPDFComponent.LayoutComponentNamespace.LayoutComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.LayoutComponentNamespace.LayoutComponent), layout.GUID);
                // GuiHandler is set explicitly to null only in these four tree views.
                this.Views.Add(layout.GUID, new NovaView()
                {
                    GuiHandler = null,
                    PresetType = layout.GetPresetType(),
                    TabIndex = -1
                });

                NovaPDFComponent.ContentComponentNamespace.ContentComponent content = new NovaPDFComponent.ContentComponentNamespace.ContentComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.ContentComponentNamespace.ContentComponent), content.GUID);
                this.Views.Add(content.GUID, new NovaView()
                {
                    GuiHandler = null,
                    PresetType = content.GetPresetType(),
                    TabIndex = -2
                });

                NovaPDFComponent.ActionComponentNamespace.ActionComponent action =
                       new NovaPDFComponent.ActionComponentNamespace.ActionComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.ActionComponentNamespace.ActionComponent), action.GUID);
                this.Views.Add(action.GUID, new NovaView()
                {
                    GuiHandler = null,
                    PresetType = action.GetPresetType(),
                    TabIndex = -3
                });
                NovaPDFComponent.GeneratePDFComponent.GeneratePDFComponent generatePDFComponent =
                       new NovaPDFComponent.GeneratePDFComponent.GeneratePDFComponent();
                this.ComponentGuids.Add(typeof(NovaPDFComponent.GeneratePDFComponent.GeneratePDFComponent), generatePDFComponent.GUID);
                this.Views.Add(generatePDFComponent.GUID, new NovaView()
                {
                    GuiHandler = null,
                    PresetType = generatePDFComponent.GetPresetType(),
                    TabIndex = -4
                });

                #endregion

                #region GUI Crumb Filling

                // From here on each component follows one pattern: store its Semantic on the view,
                // then build a crumb only when the tree node for that semantic is not hidden,
                // attach it and store it as the view's Crumb. Views whose crumb is never built
                // keep Crumb null, and GetCurrentStatePath skips such views when turning paths
                // into GUIDs.
                NovaCrumb root = null;
                // Semantic is stored before the visibility test, so a hidden component still has
                // it; RefreshPresetCollection and GetSemanticPaths read Views[...].Semantic.
                this.Views[general.GUID].Semantic = WAFramework.Semantics.PROFILE;
                // Most semantic lookups below read .Hidden straight from GetSemanticNode, so their
                // nodes must be present in the tree; a missing one throws and the catch ends the
                // crumb building at that point. Only METADATA and OAUTH are null-checked.
                if (!GetSemanticNode(WAFramework.Semantics.PROFILE).Hidden)
                {
                    this._crumbs = new NovaCrumb()
                    {
                        Name = App._resources["NovaProfile"] as string,
                        Component = general.GUID,
                        SemanticName = WAFramework.Semantics.PROFILE
                    };
                    root = this._crumbs;
                    this.Views[general.GUID].Crumb = root;
                }
                // Group headers are not parents: each non-clickable header is added to root.Crumbs
                // right before its options, which are root's children too, so root.Crumbs is a
                // flat list of header, options, header, options. With SAVE hidden and MERGE
                // visible, for example, root holds the general header followed by the merge crumb.
                NovaCrumb profilePreset = null;
                profilePreset = new NovaCrumb()
                {
                    Name = App._resources["GeneralPresetsGroup"] as string,
                    IsClickable = false
                };
                root.Crumbs.Add(profilePreset);

                NovaCrumb saveOption = null;
                this.Views[saveOptions.GUID].Semantic = WAFramework.Semantics.SAVE;
                // Every option test also requires root, so no option crumb exists without the
                // profile crumb.
                if (!GetSemanticNode(WAFramework.Semantics.SAVE).Hidden && (root != null))
                {
                    saveOption = new NovaCrumb()
                    {
                        Name = App._resources["SaveOptions"] as string,
                        Component = saveOptions.GUID,
                        SemanticName = WAFramework.Semantics.SAVE
                    };
                    root.Crumbs.Add(saveOption);
                    this.Views[saveOptions.GUID].Crumb = saveOption;
                }
                NovaCrumb mergeOption = null;
                this.Views[merge.GUID].Semantic = WAFramework.Semantics.MERGE;
                if (!GetSemanticNode(WAFramework.Semantics.MERGE).Hidden && (root != null))
                {
                    mergeOption = new NovaCrumb()
                    {
                        Name = App._resources["MergeOptions"] as string,
                        Component = merge.GUID,
                        SemanticName = WAFramework.Semantics.MERGE
                    };
                    root.Crumbs.Add(mergeOption);
                    this.Views[merge.GUID].Crumb = mergeOption;
                }
                // The header is taken out when none of its options was built, for example with
                // both SAVE and MERGE hidden, so no empty group stays in the list.
                if ((saveOption == null) && (mergeOption == null))
                {
                    root.Crumbs.Remove(profilePreset);
                }

                // The document header is added before its options are known and removed again at
                // the end if none of the tested options appears.
                NovaCrumb documentPreset = null;
                documentPreset = new NovaCrumb()
                {
                    Name = App._resources["DocumentPresetsGroup"] as string,
                    IsClickable = false
                };
                root.Crumbs.Add(documentPreset);
                NovaCrumb documentInfoOption = null;
                this.Views[documentInfo.GUID].Semantic = WAFramework.Semantics.DOCUMENT_INFO;
                if (!GetSemanticNode(WAFramework.Semantics.DOCUMENT_INFO).Hidden && (root != null))
                {
                    documentInfoOption = new NovaCrumb()
                    {
                        Name = App._resources["DocumentInfo"] as string,
                        Component = documentInfo.GUID,
                        SemanticName = WAFramework.Semantics.DOCUMENT_INFO
                    };
                    root.Crumbs.Add(documentInfoOption);
                    this.Views[documentInfo.GUID].Crumb = documentInfoOption;
                }
                NovaCrumb metadataOption = null;
                this.Views[metadata.GUID].Semantic = WAFramework.Semantics.METADATA;
                // METADATA may be absent from the tree, so a null node counts as hidden here
                // instead of throwing.
                CTLUtil.ContentType metadataContainer = GetSemanticNode(WAFramework.Semantics.METADATA);
                if (metadataContainer != null && !metadataContainer.Hidden && (root != null))
                {
                    metadataOption = new NovaCrumb()
                    {
                        Name = App._resources["Metadata"] as string,
                        Component = metadata.GUID,
                        SemanticName = WAFramework.Semantics.METADATA
                    };
                    root.Crumbs.Add(metadataOption);
                    this.Views[metadata.GUID].Crumb = metadataOption;
                }
                NovaCrumb copyrightOption = null;
                this.Views[documentRights.GUID].Semantic = WAFramework.Semantics.COPYRIGHT;
                if (!GetSemanticNode(WAFramework.Semantics.COPYRIGHT).Hidden && (root != null))
                {
                    copyrightOption = new NovaCrumb()
                    {
                        Name = App._resources["DocumentRights"] as string,
                        Component = documentRights.GUID,
                        SemanticName = WAFramework.Semantics.COPYRIGHT
                    };
                    root.Crumbs.Add(copyrightOption);
                    this.Views[documentRights.GUID].Crumb = copyrightOption;
                }
                NovaCrumb viewerOption = null;
                this.Views[viewerOptions.GUID].Semantic = WAFramework.Semantics.VIEWER_OPTION;
                if (!GetSemanticNode(WAFramework.Semantics.VIEWER_OPTION).Hidden && (root != null))
                {
                    viewerOption = new NovaCrumb()
                    {
                        Name = App._resources["ViewerOptions"] as string,
                        Component = viewerOptions.GUID,
                        SemanticName = WAFramework.Semantics.VIEWER_OPTION
                    };
                    root.Crumbs.Add(viewerOption);
                    this.Views[viewerOptions.GUID].Crumb = viewerOption;
                }
                NovaCrumb fontOption = null;
                this.Views[fonts.GUID].Semantic = WAFramework.Semantics.FONT;
                if (!GetSemanticNode(WAFramework.Semantics.FONT).Hidden && (root != null))
                {
                    fontOption = new NovaCrumb()
                    {
                        Name = App._resources["Fonts"] as string,
                        Component = fonts.GUID,
                        SemanticName = WAFramework.Semantics.FONT
                    };
                    root.Crumbs.Add(fontOption);
                    this.Views[fonts.GUID].Crumb = fontOption;
                }
                NovaCrumb securityOption = null;
                this.Views[security.GUID].Semantic = WAFramework.Semantics.SECURITY;
                if (!GetSemanticNode(WAFramework.Semantics.SECURITY).Hidden && (root != null))
                {
                    securityOption = new NovaCrumb()
                    {
                        Name = App._resources["Security"] as string,
                        Component = security.GUID,
                        SemanticName = WAFramework.Semantics.SECURITY
                    };
                    root.Crumbs.Add(securityOption);
                    this.Views[security.GUID].Crumb = securityOption;
                }
                // The removal test looks only at document info, viewer options, fonts and
                // security, so metadata or document-rights crumbs on their own do not keep the
                // document header.
                if ((documentInfoOption == null) && (viewerOption == null) && (fontOption == null) && (securityOption == null))
                {
                    root.Crumbs.Remove(documentPreset);
                }

                // Graphics group: content compression, image conversion and image downsampling.
                NovaCrumb graphicPreset = null;
                graphicPreset = new NovaCrumb()
                {
                    Name = App._resources["GraphicsPresetsGroup"] as string,
                    IsClickable = false
                };
                root.Crumbs.Add(graphicPreset);
                NovaCrumb compressionOption = null;
                this.Views[contentCompression.GUID].Semantic = WAFramework.Semantics.CONTENT_COMPRESSION;
                if (!GetSemanticNode(WAFramework.Semantics.CONTENT_COMPRESSION).Hidden && (root != null))
                {
                    compressionOption = new NovaCrumb()
                    {
                        Name = App._resources["ContentCompression"] as string,
                        Component = contentCompression.GUID,
                        SemanticName = WAFramework.Semantics.CONTENT_COMPRESSION
                    };
                    root.Crumbs.Add(compressionOption);
                    this.Views[contentCompression.GUID].Crumb = compressionOption;
                }
                NovaCrumb imageOption = null;
                this.Views[imageConversion.GUID].Semantic = WAFramework.Semantics.IMAGE_CONVERSION;
                if (!GetSemanticNode(WAFramework.Semantics.IMAGE_CONVERSION).Hidden && (root != null))
                {
                    imageOption = new NovaCrumb()
                    {
                        Name = App._resources["ImageConversion"] as string,
                        Component = imageConversion.GUID,
                        SemanticName = WAFramework.Semantics.IMAGE_CONVERSION
                    };
                    root.Crumbs.Add(imageOption);
                    this.Views[imageConversion.GUID].Crumb = imageOption;
                }
                NovaCrumb subsampleOption = null;
                this.Views[imageDownsampling.GUID].Semantic = WAFramework.Semantics.IMAGE_DOWNSAMPLING;
                if (!GetSemanticNode(WAFramework.Semantics.IMAGE_DOWNSAMPLING).Hidden && (root != null))
                {
                    subsampleOption = new NovaCrumb()
                    {
                        Name = App._resources["ImageDownsampling"] as string,
                        Component = imageDownsampling.GUID,
                        SemanticName = WAFramework.Semantics.IMAGE_DOWNSAMPLING
                    };
                    root.Crumbs.Add(subsampleOption);
                    this.Views[imageDownsampling.GUID].Crumb = subsampleOption;
                }
                if ((compressionOption == null) && (imageOption == null) && (subsampleOption == null))
                {
                    root.Crumbs.Remove(graphicPreset);
                }

                // Others group: bookmarks, links, advanced options, user tags and save rules, in
                // that order in root.Crumbs.
                NovaCrumb otherPreset = null;
                otherPreset = new NovaCrumb()
                {
                    Name = App._resources["OthersPresetsGroup"] as string,
                    IsClickable = false
                };
                root.Crumbs.Add(otherPreset);
                NovaCrumb bookmarkOption = null;
                this.Views[bookmarks.GUID].Semantic = WAFramework.Semantics.BOOKMARKS;
                if (!GetSemanticNode(WAFramework.Semantics.BOOKMARKS).Hidden && (root != null))
                {
                    bookmarkOption = new NovaCrumb()
                    {
                        Name = App._resources["Bookmarks"] as string,
                        Component = bookmarks.GUID,
                        SemanticName = WAFramework.Semantics.BOOKMARKS
                    };
                    root.Crumbs.Add(bookmarkOption);
                    this.Views[bookmarks.GUID].Crumb = bookmarkOption;
                }
                NovaCrumb linkOption = null;
                this.Views[links.GUID].Semantic = WAFramework.Semantics.LINK;
                if (!GetSemanticNode(WAFramework.Semantics.LINK).Hidden && (root != null))
                {
                    linkOption = new NovaCrumb()
                    {
                        Name = App._resources["Links"] as string,
                        Component = links.GUID,
                        SemanticName = WAFramework.Semantics.LINK
                    };
                    root.Crumbs.Add(linkOption);
                    this.Views[links.GUID].Crumb = linkOption;
                }
                NovaCrumb advancedOption = null;
                this.Views[advanced.GUID].Semantic = WAFramework.Semantics.ADVANCED_OPTION;
                if (!GetSemanticNode(WAFramework.Semantics.ADVANCED_OPTION).Hidden && (root != null))
                {
                    advancedOption = new NovaCrumb()
                    {
                        Name = App._resources["AdvancedOptions"] as string,
                        Component = advanced.GUID,
                        SemanticName = WAFramework.Semantics.ADVANCED_OPTION
                    };
                    root.Crumbs.Add(advancedOption);
                    this.Views[advanced.GUID].Crumb = advancedOption;
                }
                NovaCrumb userTagOption = null;
                this.Views[userTags.GUID].Semantic = WAFramework.Semantics.USER_TAGS;
                if (!GetSemanticNode(WAFramework.Semantics.USER_TAGS).Hidden && (root != null))
                {
                    userTagOption = new NovaCrumb()
                    {
                        Name = App._resources["UserTags"] as string,
                        Component = userTags.GUID,
                        SemanticName = WAFramework.Semantics.USER_TAGS
                    };
                    root.Crumbs.Add(userTagOption);
                    this.Views[userTags.GUID].Crumb = userTagOption;
                }
                NovaCrumb saveRulesOption = null;
                this.Views[saveRules.GUID].Semantic = WAFramework.Semantics.SAVE_RULES;
                if (!GetSemanticNode(WAFramework.Semantics.SAVE_RULES).Hidden && (root != null))
                {
                    saveRulesOption = new NovaCrumb()
                    {
                        Name = App._resources["SaveRules"] as string,
                        Component = saveRules.GUID,
                        SemanticName = WAFramework.Semantics.SAVE_RULES
                    };
                    root.Crumbs.Add(saveRulesOption);
                    this.Views[saveRules.GUID].Crumb = saveRulesOption;
                }
                // All five options of the Others group count toward keeping its header.
                if ((bookmarkOption == null) && (linkOption == null) && (advancedOption == null) && (saveRulesOption == null) && (userTagOption == null))
                {
                    root.Crumbs.Remove(otherPreset);
                }
                // Layout group: Borders gets its first crumb inside this group; a second Borders
                // crumb is built later under the Layout crumb.
                NovaCrumb layoutPreset = null;
                layoutPreset = new NovaCrumb()
                {
                    Name = App._resources["LayoutPresetsGroup"] as string,
                    IsClickable = false
                };
                root.Crumbs.Add(layoutPreset);
                NovaCrumb imageWatermarkOption = null;
                this.Views[imageWatermark.GUID].Semantic = WAFramework.Semantics.IMAGE_WATERMARK;
                if (!GetSemanticNode(WAFramework.Semantics.IMAGE_WATERMARK).Hidden && (root != null))
                {
                    imageWatermarkOption = new NovaCrumb()
                    {
                        Name = App._resources["ImageWatermarks"] as string,
                        Component = imageWatermark.GUID,
                        SemanticName = WAFramework.Semantics.IMAGE_WATERMARK
                    };
                    root.Crumbs.Add(imageWatermarkOption);
                    this.Views[imageWatermark.GUID].Crumb = imageWatermarkOption;
                }
                NovaCrumb textWatermarkOption = null;
                this.Views[textWatermark.GUID].Semantic = WAFramework.Semantics.TEXT_WATERMARK;
                if (!GetSemanticNode(WAFramework.Semantics.TEXT_WATERMARK).Hidden && (root != null))
                {
                    textWatermarkOption = new NovaCrumb()
                    {
                        Name = App._resources["TextWatermarks"] as string,
                        Component = textWatermark.GUID,
                        SemanticName = WAFramework.Semantics.TEXT_WATERMARK
                    };
                    root.Crumbs.Add(textWatermarkOption);
                    this.Views[textWatermark.GUID].Crumb = textWatermarkOption;
                }
                NovaCrumb overlayOption = null;
                this.Views[overlays.GUID].Semantic = WAFramework.Semantics.OVERLAY;
                if (!GetSemanticNode(WAFramework.Semantics.OVERLAY).Hidden && (root != null))
                {
                    overlayOption = new NovaCrumb()
                    {
                        Name = App._resources["Overlays"] as string,
                        Component = overlays.GUID,
                        SemanticName = WAFramework.Semantics.OVERLAY
                    };
                    root.Crumbs.Add(overlayOption);
                    this.Views[overlays.GUID].Crumb = overlayOption;
                }
                NovaCrumb signatureOption = null;
                this.Views[signature.GUID].Semantic = WAFramework.Semantics.SIGNATURE;
                if (!GetSemanticNode(WAFramework.Semantics.SIGNATURE).Hidden && (root != null))
                {
                    signatureOption = new NovaCrumb()
                    {
                        Name = App._resources["Signatures"] as string,
                        Component = signature.GUID,
                        SemanticName = WAFramework.Semantics.SIGNATURE
                    };
                    root.Crumbs.Add(signatureOption);
                    this.Views[signature.GUID].Crumb = signatureOption;
                }
                NovaCrumb borderOption = null;
                this.Views[borders.GUID].Semantic = WAFramework.Semantics.BORDER;
                if (!GetSemanticNode(WAFramework.Semantics.BORDER).Hidden && (root != null))
                {
                    borderOption = new NovaCrumb()
                    {
                        Name = App._resources["Borders"] as string,
                        Component = borders.GUID,
                        SemanticName = WAFramework.Semantics.BORDER
                    };
                    root.Crumbs.Add(borderOption);
                    this.Views[borders.GUID].Crumb = borderOption;
                }
                // Only the first Borders crumb counts toward keeping this header; the nested one
                // is built after this test.
                if ((imageWatermarkOption == null) && (textWatermarkOption == null) && (overlayOption == null) && (signatureOption == null) && (borderOption == null))
                {
                    root.Crumbs.Remove(layoutPreset);
                }

                // Local group: open viewer, after-save action, copy and delete.
                NovaCrumb localPreset = null;
                localPreset = new NovaCrumb()
                {
                    Name = App._resources["LocalPresetsGroup"] as string,
                    IsClickable = false
                };
                root.Crumbs.Add(localPreset);
                NovaCrumb openOption = null;
                this.Views[open.GUID].Semantic = WAFramework.Semantics.OPEN;
                if (!GetSemanticNode(WAFramework.Semantics.OPEN).Hidden && (root != null))
                {
                    openOption = new NovaCrumb()
                    {
                        Name = App._resources["OpenViewer"] as string,
                        Component = open.GUID,
                        SemanticName = WAFramework.Semantics.OPEN
                    };
                    root.Crumbs.Add(openOption);
                    this.Views[open.GUID].Crumb = openOption;
                }
                NovaCrumb runOption = null;
                this.Views[afterSaveAction.GUID].Semantic = WAFramework.Semantics.RUN;
                if (!GetSemanticNode(WAFramework.Semantics.RUN).Hidden && (root != null))
                {
                    runOption = new NovaCrumb()
                    {
                        Name = App._resources["AfterSaveAction"] as string,
                        Component = afterSaveAction.GUID,
                        SemanticName = WAFramework.Semantics.RUN
                    };
                    root.Crumbs.Add(runOption);
                    this.Views[afterSaveAction.GUID].Crumb = runOption;
                }
                NovaCrumb copyOption = null;
                this.Views[copy.GUID].Semantic = WAFramework.Semantics.COPY;
                if (!GetSemanticNode(WAFramework.Semantics.COPY).Hidden && (root != null))
                {
                    copyOption = new NovaCrumb()
                    {
                        Name = App._resources["AfterSaveCopy"] as string,
                        Component = copy.GUID,
                        SemanticName = WAFramework.Semantics.COPY
                    };
                    root.Crumbs.Add(copyOption);
                    this.Views[copy.GUID].Crumb = copyOption;
                }
                NovaCrumb deleteOption = null;
                this.Views[delete.GUID].Semantic = WAFramework.Semantics.DELETE;
                if (!GetSemanticNode(WAFramework.Semantics.DELETE).Hidden && (root != null))
                {
                    deleteOption = new NovaCrumb()
                    {
                        Name = App._resources["AfterSaveDelete"] as string,
                        Component = delete.GUID,
                        SemanticName = WAFramework.Semantics.DELETE
                    };
                    root.Crumbs.Add(deleteOption);
                    this.Views[delete.GUID].Crumb = deleteOption;
                }
                // The local header survives if any of its four options was built.
                if ((openOption == null) && (runOption == null) && (copyOption == null) && (deleteOption == null))
                {
                    root.Crumbs.Remove(localPreset);
                }
                // Email group: MAPI, Outlook, OAuth and SMTP, appended to root.Crumbs in that
                // order.
                NovaCrumb emailPreset = null;
                emailPreset = new NovaCrumb()
                {
                    Name = App._resources["EmailPresetsGroup"] as string,
                    IsClickable = false
                };
                root.Crumbs.Add(emailPreset);
                NovaCrumb mapiOption = null;
                this.Views[mapi.GUID].Semantic = WAFramework.Semantics.MAPI;
                if (!GetSemanticNode(WAFramework.Semantics.MAPI).Hidden && (root != null))
                {
                    mapiOption = new NovaCrumb()
                    {
                        Name = App._resources["EmailMapi"] as string,
                        Component = mapi.GUID,
                        SemanticName = WAFramework.Semantics.MAPI
                    };
                    root.Crumbs.Add(mapiOption);
                    this.Views[mapi.GUID].Crumb = mapiOption;
                }
                NovaCrumb outlookOption = null;
                this.Views[outlook.GUID].Semantic = WAFramework.Semantics.OUTLOOK;
                if (!GetSemanticNode(WAFramework.Semantics.OUTLOOK).Hidden && (root != null))
                {
                    outlookOption = new NovaCrumb()
                    {
                        Name = App._resources["EmailOutlook"] as string,
                        Component = outlook.GUID,
                        SemanticName = WAFramework.Semantics.OUTLOOK
                    };
                    root.Crumbs.Add(outlookOption);
                    this.Views[outlook.GUID].Crumb = outlookOption;
                }
                NovaCrumb oauthOption = null;
                this.Views[oauth.GUID].Semantic = WAFramework.Semantics.OAUTH;
                // OAUTH starts out as hidden, so a tree without that node leaves the OAuth crumb
                // out instead of throwing.
                bool isOAuthHidden = true;
                CTLUtil.ContentType cTLOAuth = GetSemanticNode(WAFramework.Semantics.OAUTH);
                if (cTLOAuth != null)
                {
                    isOAuthHidden = cTLOAuth.Hidden;
                }
                if (!isOAuthHidden && (root != null))
                {
                    oauthOption = new NovaCrumb()
                    {
                        Name = App._resources["EmailOAuth"] as string,
                        Component = oauth.GUID,
                        SemanticName = WAFramework.Semantics.OAUTH
                    };
                    root.Crumbs.Add(oauthOption);
                    this.Views[oauth.GUID].Crumb = oauthOption;
                }

                NovaCrumb smtpOption = null;
                this.Views[smtp.GUID].Semantic = WAFramework.Semantics.SMTP;
                if (!GetSemanticNode(WAFramework.Semantics.SMTP).Hidden && (root != null))
                {
                    smtpOption = new NovaCrumb()
                    {
                        Name = App._resources["EmailSmtp"] as string,
                        Component = smtp.GUID,
                        SemanticName = WAFramework.Semantics.SMTP
                    };
                    root.Crumbs.Add(smtpOption);
                    this.Views[smtp.GUID].Crumb = smtpOption;
                }
                // The email header survives if any one of the four email crumbs was built.
                if ((mapiOption == null) && (smtpOption == null) && (outlookOption == null) && (oauthOption == null))
                {
                    root.Crumbs.Remove(emailPreset);
                }
                // Upload group: FTP and SFTP.
                NovaCrumb uploadPreset = null;
                uploadPreset = new NovaCrumb()
                {
                    Name = App._resources["UploadPresetsGroup"] as string,
                    IsClickable = false
                };
                root.Crumbs.Add(uploadPreset);
                NovaCrumb ftpOption = null;
                this.Views[FTP.GUID].Semantic = WAFramework.Semantics.FTP;
                if (!GetSemanticNode(WAFramework.Semantics.FTP).Hidden && (root != null))
                {
                    ftpOption = new NovaCrumb()
                    {
                        Name = App._resources["FTP"] as string,
                        Component = FTP.GUID,
                        SemanticName = WAFramework.Semantics.FTP
                    };
                    root.Crumbs.Add(ftpOption);
                    this.Views[FTP.GUID].Crumb = ftpOption;
                }
                NovaCrumb sftpOption = null;
                this.Views[SFTP.GUID].Semantic = WAFramework.Semantics.SFTP;
                if (!GetSemanticNode(WAFramework.Semantics.SFTP).Hidden && (root != null))
                {
                    sftpOption = new NovaCrumb()
                    {
                        Name = App._resources["SFTP"] as string,
                        Component = SFTP.GUID,
                        SemanticName = WAFramework.Semantics.SFTP
                    };
                    root.Crumbs.Add(sftpOption);
                    this.Views[SFTP.GUID].Crumb = sftpOption;
                }
                // The upload header is taken out only when both FTP and SFTP crumbs are missing.
                if ((ftpOption == null) && (sftpOption == null))
                {
                    root.Crumbs.Remove(uploadPreset);
                }

                // The Content crumb has no visibility test: it is built whenever the root exists,
                // and the Layout crumb hangs beneath it rather than beneath root.
                NovaCrumb contency = null;
                this.Views[content.GUID].Semantic = WAFramework.Semantics.CONTENT;
                if (root != null)
                {
                    contency = new NovaCrumb()
                    {
                        Name = App._resources["Content"] as string,
                        Component = content.GUID,
                        SemanticName = WAFramework.Semantics.CONTENT
                    };
                    root.Crumbs.Add(contency);
                    this.Views[content.GUID].Crumb = contency;
                }

                NovaCrumb layOutPreset = null;
                this.Views[layout.GUID].Semantic = WAFramework.Semantics.LAYOUT;
                // Layout depends only on Content having been built; its own tree node is never
                // consulted.
                if (contency != null)
                {
                    layOutPreset = new NovaCrumb()
                    {
                        Name = App._resources["Layout"] as string,
                        Component = layout.GUID,
                        SemanticName = WAFramework.Semantics.LAYOUT,
                    };
                    contency.Crumbs.Add(layOutPreset);
                    this.Views[layout.GUID].Crumb = layOutPreset;
                }
                // Borders is attached a second time, under Layout. When both Borders crumbs are
                // built, this assignment leaves Views[borders].Crumb pointing at the nested one,
                // so path lookups and labels use that crumb.
                NovaCrumb borderOption2 = null;
                this.Views[borders.GUID].Semantic = WAFramework.Semantics.BORDER;
                if (!GetSemanticNode(WAFramework.Semantics.BORDER).Hidden && (layOutPreset != null))
                {
                    borderOption2 = new NovaCrumb()
                    {
                        Name = App._resources["Borders"] as string,
                        Component = borders.GUID,
                        SemanticName = WAFramework.Semantics.BORDER
                    };
                    layOutPreset.Crumbs.Add(borderOption2);
                    this.Views[borders.GUID].Crumb = borderOption2;
                }

                // The generate crumb goes directly under root, and the Action crumb below can
                // exist only beneath it.
                NovaCrumb generateOption = null;
                this.Views[generatePDFComponent.GUID].Semantic = WAFramework.Semantics.GENERATE;
                if (!GetSemanticNode(WAFramework.Semantics.GENERATE).Hidden && (root != null))
                {
                    generateOption = new NovaCrumb()
                    {
                        Name = App._resources["GeneratePDF"] as string,
                        Component = generatePDFComponent.GUID,
                        SemanticName = WAFramework.Semantics.GENERATE
                    };
                    root.Crumbs.Add(generateOption);
                    this.Views[generatePDFComponent.GUID].Crumb = generateOption;
                }

                NovaCrumb action1 = null;
                this.Views[action.GUID].Semantic = WAFramework.Semantics.ACTION;
                // Action needs both its own node visible and the generate crumb built.
                if (!GetSemanticNode(WAFramework.Semantics.ACTION).Hidden && (generateOption != null))
                {
                    action1 = new NovaCrumb()
                    {
                        Name = App._resources["Action"] as string,
                        Component = action.GUID,
                        SemanticName = WAFramework.Semantics.ACTION,
                    };
                    generateOption.Crumbs.Add(action1);
                    this.Views[action.GUID].Crumb = action1;
                }
                #endregion
            }
            catch (Exception e)
            {
                // One catch covers both dictionaries and the crumb tree: whatever was added before
                // an exception stays, the rest is missing, and this log line is the only trace.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GenerateDictionaries: Error - " + e.Message);
            }
        }
        #endregion

        #region Preset Management
        /// <summary>
        /// Fetches one preset row and deserializes its Data with the preset type registered for its
        /// TypeGuid; no link rows are fetched or applied here, unlike LoadPreset. Any failure,
        /// including an unknown TypeGuid, a null reply or bad XML, is logged and yields null.
        /// </summary>
        public WAFramework.Preset GetPreset(Guid id)
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreset: Start getting preset with id: " + id.ToString());
                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
                // The name is logged from the reply, so a null reply throws on this line and ends
                // in the catch.
                Preset toBeReturned = client.GetPreset(id, App.OEMID);
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreset: Found preset with id: " + id.ToString() + " and name: " + toBeReturned.Name);

                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreset: Before deserialization of preset with type: " + toBeReturned.TypeGuid.ToString());
                // The TypeGuid must already be in Views; an unknown one throws
                // KeyNotFoundException, which the catch turns into null.
                XmlSerializer serializer = new XmlSerializer(this._views[toBeReturned.TypeGuid].PresetType);
                StringReader reader = new StringReader(toBeReturned.Data);                
                return serializer.Deserialize(reader) as WAFramework.Preset; 
            }
            catch (Exception e)
            {
                // Errors are never rethrown here; callers see only null.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPreset: Error - " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Rebuilds a preset and everything linked below it from the service into one object graph
        /// and returns the node for id. The steps run in a fixed order: deserialize each preset
        /// once, pair links whose ends were both deserialized, copy children reached through
        /// several links, re-point each link's parent at the copy it belongs under, attach
        /// references, then optionally regenerate ids and localize vendor names. With regenerate
        /// the result is a private, user-created copy with fresh ids; with saveTokens OAuth tokens
        /// follow the new ids. Any exception is logged and returns null.
        /// </summary>
        public WAFramework.Preset LoadPreset(Guid id, bool regenerate, bool saveTokens = false)
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: Start getting preset with id: " + id.ToString());
                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }

                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: Before load preset tree for id: " + id.ToString());
                // The reply holds flat lists of presets and links; each link names its parent and
                // child presets plus a ParentLinkId naming the link through which the parent was
                // reached, Guid.Empty at the top, the same shape ParsePreset writes.
                PresetTreeData presetTreeData = client.LoadPresetTree(id, App.OEMID);

                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: Before deserialization of the preset tree");
                // Presets are keyed by their stored id and links by LinkId; both dictionaries live
                // only for this call.
                Dictionary<Guid, WAFramework.Preset> deserializedPresets = new Dictionary<Guid, WAFramework.Preset>();
                Dictionary<Guid, LinkData> deserializedLinks = new Dictionary<Guid, LinkData>();

                foreach (ServiceClient.WAFService.Preset preset in presetTreeData.Presets)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: Before deserialization of preset with id: " + preset.Id.ToString());
                    // A type missing from Views throws KeyNotFoundException and the whole load
                    // returns null; LoadPresetForImport skips such presets instead.
                    XmlSerializer serializer = new XmlSerializer(_views[preset.TypeGuid].PresetType);
                    // Layout preset XML containing commas has every comma turned into a dot before
                    // parsing, so "12,5" becomes "12.5", because XmlSerializer reads numbers only
                    // in the invariant format. The swap covers the whole XML string, text values
                    // included.
                    if (preset.Data.Contains("<LayoutsPreset") && preset.Data.Contains("</LayoutsPreset>") && preset.Data.Contains(","))
                    {
                        preset.Data = preset.Data.Replace(',', '.');
                    }
                    StringReader reader = new StringReader(preset.Data);
                    // ParsePreset writes a child shared by several parents once per parent, so the
                    // same id can arrive more than once; only the first row is deserialized.
                    if (!deserializedPresets.ContainsKey(preset.Id))
                    {
                        deserializedPresets.Add(preset.Id, serializer.Deserialize(reader) as WAFramework.Preset);
                    }
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: After deserialization of preset with id: " + preset.Id.ToString());
                }

                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: Before processing links");
                // A link is kept only when both of its presets were deserialized.
                // LinkData.ParentId takes the link's ParentLinkId, so from here on it names a
                // link, not a preset. Two links with the same LinkId make Add throw.
                foreach (Link link in presetTreeData.Links)
                {
                    if (deserializedPresets.ContainsKey(link.ParentId) && deserializedPresets.ContainsKey(link.ChildId))
                        deserializedLinks.Add(
                            link.LinkId,
                            new LinkData { ParentId = link.ParentLinkId, Parent = deserializedPresets[link.ParentId], Child = deserializedPresets[link.ChildId] });
                }

                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: After processing links");
                // A preset reached through more than one link gets one copy per link, so no two
                // parents share an instance and later id changes on one copy don't show under
                // another parent.
                foreach (Guid presetId in deserializedPresets.Keys)
                {
                    IEnumerable<LinkData> presetLinks = deserializedLinks.Values.Where(l => l.Child.Id == presetId);
                    if (presetLinks.Count() > 1)
                    {
                        //a preset with more than one parent is copied so that no instance is shared between parents
                        foreach (LinkData link in presetLinks)
                        {
                            // Activator passes the preset itself to a constructor of its own type,
                            // so each preset type needs a constructor that takes an instance of
                            // that type. The original stays in deserializedPresets but is no
                            // longer the child of any link.
                            link.Child = Activator.CreateInstance(link.Child.GetType(), link.Child) as WAFramework.Preset;
                        }
                    }
                }

                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: After duplicate presets if children in multiple links");
                // Second pass fixes parents: a link whose parent was copied still points at the
                // original, so its Parent becomes the Child of the link named by ParentId.
                // Example: R links to A through L1 and L3, and A links to B through L2 (parent
                // link L1) and L4 (parent link L3). A and B are each copied twice; L2's parent
                // becomes L1's copy of A and L4's parent becomes L3's copy.
                foreach (Guid linkId in deserializedLinks.Keys)
                {
                    LinkData link = deserializedLinks[linkId];
                    if (link.ParentId != Guid.Empty)
                    {
                        // Links at the top, with ParentId Guid.Empty, keep the root instance from
                        // deserializedPresets; a ParentId naming a link that was dropped above
                        // throws, and the load returns null.
                        link.Parent = deserializedLinks[link.ParentId].Child;
                    }
                }
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: After update parents");

                // References are attached in the order the service lists the links, and only for
                // links kept in the pairing step.
                foreach (Link link in presetTreeData.Links)
                {
                    if (deserializedPresets.ContainsKey(link.ParentId) && deserializedPresets.ContainsKey(link.ChildId))
                    {
                        LinkData linkData = deserializedLinks[link.LinkId];
                        // The parent here is already the correct copy thanks to the previous pass,
                        // so each copy receives its own children.
                        linkData.Parent.AddReference(link.Semantic, linkData.Child);
                        // Only temporary children are given new identities, and only when
                        // regenerate is set; each per-link copy gets its own new id, while
                        // non-temporary children keep theirs.
                        if (linkData.Child.IsTemporary & regenerate)
                        {
                            KeyValuePair<string, string>? refAndAccessTokens = null;
                            // Tokens are read under the old id before it is replaced and written
                            // under the new id afterwards; reversing these steps would ask for
                            // tokens under an id that was just generated. Only OAuth presets set
                            // to SameAccount carry their tokens over.
                            if (saveTokens)
                            {
                                if (linkData.Child is NovaPDFComponent.EmailOAuthComponentNamespace.EmailOAuthPreset)
                                    if ((linkData.Child as NovaPDFComponent.EmailOAuthComponentNamespace.EmailOAuthPreset).AccountType == NovaPDFComponent.EmailOAuthComponentNamespace.AccountUsageType.SameAccount)
                                        refAndAccessTokens = client.GetPresetTokens(App.OEMID, linkData.Child.Id);
                            }
                            linkData.Child.Id = Guid.NewGuid();
                            // Outside vendor mode a vendor-created child copy is handed to the
                            // current side: Administrator in AdminMode, User otherwise.
                            if (linkData.Child.Creator == WAFramework.PresetCreator.Vendor && !App.VendorMode)
                            {
                                linkData.Child.Creator = NovaUtil.Instance.AdminMode ? WAFramework.PresetCreator.Administrator : WAFramework.PresetCreator.User;
                            }
                            if (saveTokens && refAndAccessTokens != null)
                            {
                                client.SetPresetTokens(App.OEMID, linkData.Child.Id, refAndAccessTokens.Value.Key, refAndAccessTokens.Value.Value.ToString());
                            }
                        }
                    }
                }

                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: After process links => references");
                // The root copy always becomes a private, non-default, User-created preset with a
                // new id, whatever its IsTemporary flag; LoadPresetForImport does this only for
                // temporary roots.
                if (regenerate)
                {
                    KeyValuePair<string, string>? refAndAccessTokens = null;
                    if (saveTokens)
                    {
                        if (deserializedPresets[id] is NovaPDFComponent.EmailOAuthComponentNamespace.EmailOAuthPreset)
                            if ((deserializedPresets[id] as NovaPDFComponent.EmailOAuthComponentNamespace.EmailOAuthPreset).AccountType == NovaPDFComponent.EmailOAuthComponentNamespace.AccountUsageType.SameAccount)
                                refAndAccessTokens = client.GetPresetTokens(App.OEMID, deserializedPresets[id].Id);
                    }
                    // deserializedPresets[id] is the root itself; it is never replaced by a copy,
                    // since no link has it as child.
                    deserializedPresets[id].IsDefault = false;
                    deserializedPresets[id].Creator = WAFramework.PresetCreator.User;
                    deserializedPresets[id].IsPrivate = true;
                    deserializedPresets[id].Id = Guid.NewGuid();
                    if (saveTokens && refAndAccessTokens != null)
                    {
                        client.SetPresetTokens(App.OEMID, deserializedPresets[id].Id, refAndAccessTokens.Value.Key, refAndAccessTokens.Value.Value.ToString());
                    }
                }
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPreset: After regenerate ");

                // Display clean-up for vendor presets other than the root when not in vendor mode,
                // done after regeneration so that it changes only names and descriptions.
                if (!App.VendorMode)
                {
                    foreach (WAFramework.Preset p in deserializedPresets.Values)
                    {
                        if (p.Creator == WAFramework.PresetCreator.Vendor && !p.IsRoot)
                        {
                            if (!MainWindow.ConsiderVendor)
                            {
                                // With ConsiderVendor false the real name moves to VendorName and
                                // the shown name becomes the UseDefaultValues text, so every such
                                // preset appears under that one label.
                                p.VendorName = p.Metadata.Name;
                                p.Metadata.Name = App._resources["UseDefaultValues"].ToString();
                            }
                            else
                            {
                                // With ConsiderVendor true, a name that is a resource key is
                                // swapped for its localized text, again keeping the key in
                                // VendorName; other names stay as stored.
                                if (App._resources.Contains(p.Metadata.Name))
                                {
                                    p.VendorName = p.Metadata.Name;
                                    p.Metadata.Name = App._resources[p.Metadata.Name] as string;
                                }
                            }
                            // Descriptions that are resource keys are localized in both cases.
                            if (App._resources.Contains(p.Metadata.Description))
                            {
                                p.Metadata.Description = App._resources[p.Metadata.Description] as string;
                            }
                        }                        
                    }                        
                }                
                // A missing id throws KeyNotFoundException here, and the catch returns null.
                return deserializedPresets[id];
            }
            catch (Exception e)
            {
                // The message is logged without the stack, and the caller gets null whatever step
                // failed.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadPreset: Error - " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Same graph rebuild as LoadPreset, for importing, with a caller-supplied client when one
        /// is given. Differences: presets of unknown component types are skipped and links touching
        /// them dropped; no comma fix-up; no token copying, creator change or vendor renaming; and
        /// the root is reset only when it is temporary. There is no catch, so service or
        /// deserialization errors reach the caller.
        /// </summary>
        public WAFramework.Preset LoadPresetForImport(Guid id, WAFServiceContract client, bool regenerate)
        {
            // A null client gets the usual endpoint choice; a client passed in is used as is.
            if (client == null)
            {
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetForImport: Before load preset tree for id: " + id.ToString());
            // Unlike LoadPreset, a null or failing reply throws straight to the caller.
            PresetTreeData presetTreeData = client.LoadPresetTree(id, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetForImport: After load preset tree for id: " + id.ToString());
            Dictionary<Guid, WAFramework.Preset> deserializedPresets = new Dictionary<Guid, WAFramework.Preset>();
            Dictionary<Guid, LinkData> deserializedLinks = new Dictionary<Guid, LinkData>();

            foreach (ServiceClient.WAFService.Preset preset in presetTreeData.Presets)
            {
                // Unknown component types are skipped instead of failing the import; their links
                // are then dropped by the pairing test below.
                if (_views.ContainsKey(preset.TypeGuid))
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetForImport: Before deserialization of preset with id: " + preset.Id.ToString());
                    XmlSerializer serializer = new XmlSerializer(_views[preset.TypeGuid].PresetType);
                    StringReader reader = new StringReader(preset.Data);
                    if (!deserializedPresets.ContainsKey(preset.Id))
                    {
                        deserializedPresets.Add(preset.Id, serializer.Deserialize(reader) as WAFramework.Preset);
                    }
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetForImport: After deserialization of preset with id: " + preset.Id.ToString());
                }
            }

            // Same pairing rule as in LoadPreset: both ends must be present, and ParentId holds
            // the parent's link id.
            foreach (Link link in presetTreeData.Links)
            {
                if (deserializedPresets.ContainsKey(link.ParentId) && deserializedPresets.ContainsKey(link.ChildId))
                    deserializedLinks.Add(link.LinkId, new LinkData { ParentId = link.ParentLinkId, Parent = deserializedPresets[link.ParentId], Child = deserializedPresets[link.ChildId] });
            }

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetForImport: After process links");
            foreach (Guid presetId in deserializedPresets.Keys)
            {
                IEnumerable<LinkData> presetLinks = deserializedLinks.Values.Where(l => l.Child.Id == presetId);
                if (presetLinks.Count() > 1)
                {
                    //a preset with more than one parent is copied so that no instance is shared between parents
                    foreach (LinkData link in presetLinks)
                    {
                        // Copies use the same copy constructor as in LoadPreset, so each parent
                        // keeps its own instance.
                        link.Child = Activator.CreateInstance(link.Child.GetType(), link.Child) as WAFramework.Preset;
                    }
                }
            }

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetForImport: After duplicate presets if children in multiple links");
            // Re-points parents through ParentLinkId exactly as LoadPreset does; a dangling parent
            // link throws to the caller.
            foreach (Guid linkId in deserializedLinks.Keys)
            {
                LinkData link = deserializedLinks[linkId];
                if (link.ParentId != Guid.Empty)
                {
                    link.Parent = deserializedLinks[link.ParentId].Child;
                }
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetForImport: After update parents");
            foreach (Link link in presetTreeData.Links)
            {
                if (deserializedPresets.ContainsKey(link.ParentId) && deserializedPresets.ContainsKey(link.ChildId))
                {
                    LinkData linkData = deserializedLinks[link.LinkId];
                    linkData.Parent.AddReference(link.Semantic, linkData.Child);
                    // Temporary children get a new id per copy when regenerate is set; creator and
                    // tokens stay as imported.
                    if (linkData.Child.IsTemporary & regenerate)
                    {
                        linkData.Child.Id = Guid.NewGuid();
                    }
                }
            }

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetForImport: After process links => references");
            // A non-temporary root keeps its id, creator, default flag and privacy even with
            // regenerate.
            if (regenerate && deserializedPresets[id].IsTemporary)
            {
                deserializedPresets[id].IsDefault = false;
                deserializedPresets[id].Creator = WAFramework.PresetCreator.User;
                deserializedPresets[id].IsPrivate = true;
                deserializedPresets[id].Id = Guid.NewGuid();
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "LoadPresetForImport: After regenerate");
            return deserializedPresets[id];
        }
        /// <summary>
        /// Turns one preset into a service row without following its references; ParsePreset calls
        /// it for each node. IsProfile copies IsRoot, IsVendor is true only for Vendor-created
        /// presets, and TypeGuid is the component GUID the loaders look up in Views.
        /// </summary>
        public ServiceClient.WAFService.Preset SerializePreset(WAFramework.Preset preset, bool setCurrentTime)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SerializePreset: Start serialization for preset with id: " + preset.Id.ToString());
            // The serializer is built for the runtime type, so a derived preset is written with
            // all its own fields.
            XmlSerializer serializer = new XmlSerializer(preset.GetType());
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, preset);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SerializePreset: After serialization for preset with id: " + preset.Id.ToString());
            // LastSave is the current UTC time or the preset's own LastSaved; with setCurrentTime
            // false, a preset saved earlier keeps that earlier time, and one never saved keeps
            // whatever LastSaved holds.
            return new ServiceClient.WAFService.Preset
            {
                Data = writer.ToString(),
                Id = preset.Id,
                IsDefault = preset.IsDefault,
                IsPrivate = preset.IsPrivate,
                IsProfile = preset.IsRoot,
                IsTemporary = preset.IsTemporary,
                IsVendor = preset.Creator == WAFramework.PresetCreator.Vendor,
                LastSave = setCurrentTime ? DateTime.UtcNow : preset.LastSaved,
                TypeGuid = preset.Component,
                Name = preset.Metadata.Name
            };
        }
        /// <summary>
        /// Saves a preset, by default together with everything linked below it, on behalf of the
        /// current user. Ownership is stamped first, then the author is set, the graph is flattened
        /// and one SavePresetTree call stores presets, links and user. Service errors are not
        /// caught and reach the caller.
        /// </summary>
        public void SavePreset(WAFramework.Preset preset, bool saveTree = true)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePreset: start saving preset with id: " + preset.Id.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            ObservableCollection<ServiceClient.WAFService.Preset> toBeSaved = new ObservableCollection<ServiceClient.WAFService.Preset>();
            ObservableCollection<ServiceClient.WAFService.Link> links = new ObservableCollection<ServiceClient.WAFService.Link>();

            // In AdminMode the preset becomes Administrator-created, and a default one is forced
            // public.
            if (NovaUtil.Instance.AdminMode)
            {
                preset.Creator = WAFramework.PresetCreator.Administrator;

                    if (preset.IsDefault)
                    {
                    preset.IsPrivate = false;
                    }
            }
            // Vendor mode is applied after the admin stamp, so when both are on the preset ends up
            // Vendor-created and public.
            if (App.VendorMode)
            {
                preset.Creator = WAFramework.PresetCreator.Vendor;
                preset.IsPrivate = false;
            }
            // The presets stored here (the preset and the temporary ones stored with it) belong to
            // this user and name the user as their author.
            string userName = App.VendorMode ? "Vendor" : System.Environment.UserName;
            SetAuthor(preset, userName);

            // With saveTree false only the preset's own row is sent, with no links; with true
            // every preset below it is sent too. Both paths stamp the current UTC time.
            if (saveTree)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePreset: before parse preset with id: " + preset.Id.ToString());
                ParsePreset(preset, toBeSaved, links, preset.Id, Guid.Empty, true);
            }
            else
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePreset: before serialize preset with id: " + preset.Id.ToString());
                toBeSaved.Add(SerializePreset(preset, true));
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePreset: after parse or serialize ");

            // The user gets a new Id on every save; the domain and name are what this call passes
            // to identify the owner.
            PresetTreeData data = new PresetTreeData
            {
                Links = links,
                Presets = toBeSaved,
                // In vendor mode the presets belong to the service's vendor user, not to the
                // Windows user, so that user's reset to defaults leaves them.
                User = new ServiceClient.WAFService.User
                {
                    Domain = App.VendorMode ? "" : System.Environment.UserDomainName,
                    Name = userName,
                    Id = Guid.NewGuid()
                }
            };

            // Presets of the two component GUIDs tested here get the ScaleLayout special operation
            // after the tree is stored, so the operation runs only once SavePresetTree has
            // returned.
            if (preset.Component == Guid.Parse("{FC4A8291-E1C9-4448-B8D8-152445009D12}") || preset.Component == Guid.Parse("{6A75C3BA-38B0-4ed4-97B1-8610CFE74BAC}"))
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePreset: before savepresettree into db");
                client.SavePresetTree(data, App.OEMID);
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePreset: after savepresettree into db");

                SpecialOpInput scaleInput = new SpecialOpInput();
                scaleInput.OperationName = "ScaleLayout";
                // The parameter string is the preset id in "N" form, 32 hex digits without braces
                // or hyphens, then a semicolon and the OEMID, for example
                // "00112233445566778899aabbccddeeff;X".
                scaleInput.OperationParameters = preset.Id.ToString("N") + ";" + App.OEMID;

                // A failure here propagates after the tree has already been saved.
                client.ExecuteSpecialOp(scaleInput);
            }
            else
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePreset: before savepresettree into db");
                client.SavePresetTree(data, App.OEMID);
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePreset: after savepresettree into db");
            }
        }
        /// <summary>
        /// Stores a whole tree in one SaveCompletePresetTree call, keeping saved times when
        /// setCurrentTime is false, and takes an existing client and user when given. Unlike
        /// SavePreset, no creator, privacy or author stamping happens, and every row loses its
        /// default flag.
        /// </summary>
        public void SavePresetOldDateTime(WAFramework.Preset preset, WAFServiceContract client, ServiceClient.WAFService.User user, bool setCurrentTime, DateTime importProfileDateTime)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePresetOldDateTime: Start for preset with id: " + preset.Id.ToString());
            if (client == null)
            {
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
            }
            ObservableCollection<ServiceClient.WAFService.Preset> toBeSaved = new ObservableCollection<ServiceClient.WAFService.Preset>();
            ObservableCollection<ServiceClient.WAFService.Link> links = new ObservableCollection<ServiceClient.WAFService.Link>();

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePresetOldDateTime: before parse for preset with id: " + preset.Id.ToString());
            // The whole tree is always flattened here; there is no single-row option.
            ParsePreset(preset, toBeSaved, links, preset.Id, Guid.Empty, setCurrentTime);

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePresetOldDateTime: after parse for preset with id: " + preset.Id.ToString());

            // Vendor rows that never had a save time (DateTime.MinValue) take
            // importProfileDateTime when one is given: a vendor child with no time and import time
            // T gets T, while one with its own time keeps it. This can only happen with
            // setCurrentTime false, since otherwise every row already holds the current time.
            foreach (ServiceClient.WAFService.Preset item in toBeSaved)
            {
                if (item.IsVendor && item.LastSave == DateTime.MinValue && importProfileDateTime != DateTime.MinValue)
                {
                    item.LastSave = importProfileDateTime;
                }
                // Default flags are cleared on the rows only; the preset objects keep theirs.
                if (item.IsDefault)
                {
                    item.IsDefault = false;
                }
            }

            // A null user means the current Windows user with a new Id; a user passed in is sent
            // unchanged.
            PresetTreeData data = new PresetTreeData
            {
                Links = links,
                Presets = toBeSaved,
                User = user == null ? new ServiceClient.WAFService.User()
                {
                    Domain = System.Environment.UserDomainName,
                    Name = System.Environment.UserName,
                    Id = Guid.NewGuid()
                } : user
            };

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePresetOldDateTime: before save complete tree into db");
            // The call is not wrapped, so service errors reach the caller after the trace lines
            // above.
            client.SaveCompletePresetTree(data, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePresetOldDateTime: after save complete tree into db");

        }
        /// <summary>
        /// Writes the author on the preset, then recurses only into temporary children, so a
        /// non-temporary child and everything below it keep their authors, even temporary presets
        /// sitting under it.
        /// </summary>
        private static void SetAuthor(WAFramework.Preset preset, string author)
        {
            preset.Metadata.Author = author;
            // References maps a semantic name to a list of child presets; every list is walked.
            foreach (var children in preset.References.Values)
                foreach (var child in children.Where(c => c.IsTemporary))
                    SetAuthor(child, author);
        }
        /// <summary>
        /// Flattens a preset graph depth-first into the two lists the service stores: each preset
        /// is serialized before its children, and each child's link is added after the child's own
        /// subtree. Context is the top preset's id on every link. Example: R with child A with
        /// child B gives presets [R, A, B] and links [A-B with ParentLinkId L1, then R-A as L1 with
        /// ParentLinkId empty]. A child shared by two parents is written twice, which LoadPreset's
        /// duplicate check absorbs.
        /// </summary>
        private void ParsePreset(WAFramework.Preset preset, ObservableCollection<ServiceClient.WAFService.Preset> presets, ObservableCollection<ServiceClient.WAFService.Link> links, Guid context, Guid parentLink, bool setCurrentTime)
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ParsePreset: start parse preset for preset with id: " + preset.Id.ToString());
                // The row is added before the children, so the top preset is always first in the
                // list.
                presets.Add(SerializePreset(preset, setCurrentTime));
                foreach (var reference in preset.References.Keys)
                {
                    foreach (var item in preset.References[reference])
                    {
                        // The link id is made before recursing so that the child's own links can
                        // name this link as their parent link.
                        Guid newLinkId = Guid.NewGuid();
                        ParsePreset(item, presets, links, context, newLinkId, setCurrentTime);
                        // The link is appended after the child's subtree, so deeper links come
                        // earlier in the list than the links above them.
                        links.Add(new ServiceClient.WAFService.Link
                        {
                            LinkId = newLinkId,
                            ChildId = item.Id,
                            ParentId = preset.Id,
                            ParentLinkId = parentLink,
                            Semantic = reference,
                            Context = context
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the walk at this level only; the caller still adds its link
                // and carries on, so the save can go ahead with part of the tree.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ParsePreset: Error - " + e.Message);
            }
        }
        /// <summary>
        /// Refills the component's Presets collection for the profile page, passing false for
        /// considerVendorDefinedPresets; the component's runtime type must be in ComponentGuids, or
        /// the lookup throws before the refresh.
        /// </summary>
        public static void RefreshComboBoxContent(WAFramework.Component cmp)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshComboBoxContent: Start for component: " + cmp.GUID.ToString());
            // PROFILE + "/" is the exact path form the last filter clause of
            // RefreshPresetCollection tests for.
            RefreshPresetCollection(cmp.Presets, NovaUtil.Instance.ComponentGuids[cmp.GetType()], false, WAFramework.Semantics.PROFILE + "/");
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshComboBoxContent: End for component: " + cmp.GUID.ToString());
        }
        /// <summary>
        /// Reports Existing when the current user already has presets for the component and New
        /// otherwise. A null reply or any exception also gives New, so an unreachable service looks
        /// like an empty one.
        /// </summary>
        public static CheckStateResult CheckState(Guid stateComponent)
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckState: Start for component: " + stateComponent.ToString());
                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }

                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckState: Before GEtPresetsbyComponent for component: " + stateComponent.ToString());
                // Domain and name identify the user; no user Id is sent, and false is passed for
                // the vendor-preset argument.
                Collection<ServiceClient.WAFService.Preset> pwaStates =
                    client.GetPresetsByComponent(new ServiceClient.WAFService.PresetsByUserRequest
                    {
                        ComponentId = stateComponent,
                        User = new ServiceClient.WAFService.User
                        {
                            Domain = Environment.UserDomainName,
                            Name = Environment.UserName
                        }
                    }, App.OEMID, false, null, App.VendorMode);
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckState: After GEtPresetsbyComponent for component: " + stateComponent.ToString());
                // A null reply falls through to New.
                if (pwaStates != null)
                {
                    // With ConsiderVendor false only non-vendor presets count, so a component
                    // holding only vendor presets reports New.
                    if (!MainWindow.ConsiderVendor)
                    {
                        if (pwaStates.Count(p => !p.IsVendor) > 0)
                            return CheckStateResult.Existing;
                    }
                    else
                    {
                        if (pwaStates.Count() > 0)
                        {
                            return CheckStateResult.Existing;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "CheckState: Error - " + ex.Message);
            }
            // Reached on every path that did not return Existing, the error path included.
            return CheckStateResult.New;
        }
        /// <summary>
        /// Counts the presets the service lists under one fixed component GUID for the current
        /// user, leaving out toBeDeletedGuid and, with onlyPublic, private ones. Neither service
        /// errors nor a null reply are handled here.
        /// </summary>
        public static int GetProfilesCount(Guid toBeDeletedGuid, bool onlyPublic)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetProfilesCount: all profiles except " + toBeDeletedGuid.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Collection<ServiceClient.WAFService.Preset> profiles =
                client.GetPresetsByComponent(new ServiceClient.WAFService.PresetsByUserRequest
                {
                    ComponentId = new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"),
                    User = new ServiceClient.WAFService.User
                    {
                        Domain = Environment.UserDomainName,
                        Name = Environment.UserName
                    }
                }, App.OEMID, false, null, App.VendorMode);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetProfilesCount: after get presets by component");
            int result = 0;
            // Example: three presets, one of them toBeDeletedGuid and another private, count 2
            // without onlyPublic and 1 with it.
            if (onlyPublic)
            {
                result = profiles.Where(preset => !preset.IsPrivate && preset.Id != toBeDeletedGuid).Count();
            }
            else
            {
                result = profiles.Where(preset => preset.Id != toBeDeletedGuid).Count();
            }
            return result;
        }
        /// <summary>
        /// Turns the semantic path into component GUIDs, asks the service for the preset that fits
        /// that context, and loads it with regenerate, so the caller gets a private, user-created
        /// copy with new ids rather than the stored preset.
        /// </summary>
        public static WAFramework.Preset CreateNewContextualPreset(string semanticPath)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CreateNewContextualPreset: start for semantic : " + semanticPath);
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            ServiceClient.WAFService.GuidPath path = new ServiceClient.WAFService.GuidPath();
            // Path segments without a built crumb, hidden or unknown, drop out of the GUID list
            // sent to the service.
            path.Guids = Instance.GetCurrentStatePath(semanticPath);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CreateNewContextualPreset: before get contextual preset from db");
            // A null reply throws on the next log line; nothing here catches it.
            ServiceClient.WAFService.Preset metaData = client.GetContextualPreset(path, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CreateNewContextualPreset: after get contextual preset from db. Found preset with id: " + metaData.Id.ToString());
            // A failed load returns null rather than throwing, so callers must handle both
            // outcomes.
            return Instance.LoadPreset(metaData.Id, true);
        }
        /// <summary>
        /// Copy of the component's default preset: the same regenerate load as
        /// CreateNewContextualPreset, with the source chosen by component GUID alone.
        /// </summary>
        public static WAFramework.Preset CreateNewDefaultBasedPreset(Guid componentGuid)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CreateNewDefaultBasedPreset: start for component: " + componentGuid.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CreateNewDefaultBasedPreset: before GetDefaultPresetByTypeGuid from db ");
            ServiceClient.WAFService.Preset metaData = client.GetDefaultPresetByTypeGuid(componentGuid, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CreateNewDefaultBasedPreset: after GetDefaultPresetByTypeGuid from db. Found preset with id: " + metaData.Id.ToString());
            // regenerate true gives the copy fresh ids and user ownership; saveTokens stays false,
            // so no OAuth tokens follow.
            return Instance.LoadPreset(metaData.Id, true);
        }
        /// <summary>
        /// Loads the contextual preset as stored, without regenerate, so ids, creator and default
        /// flag are kept.
        /// </summary>
        public static WAFramework.Preset GetDefaultContextualPreset(string semanticPath)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDefaultContextualPreset: start for semantic: " + semanticPath);
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            ServiceClient.WAFService.GuidPath path = new ServiceClient.WAFService.GuidPath();
            path.Guids = Instance.GetCurrentStatePath(semanticPath);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDefaultContextualPreset: after GetCurrentStatePath");
            ServiceClient.WAFService.Preset metaData = client.GetContextualPreset(path, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDefaultContextualPreset: after GetContextualPreset from db. Found preset with id: " + metaData.Id.ToString());
            // A null reply from the service throws before this load; a failed load returns null.
            return Instance.LoadPreset(metaData.Id, false);
        }
        /// <summary>
        /// Loads the component's default preset as stored. RefreshPresetCollection calls it once
        /// per refresh to read which presets the profile default references.
        /// </summary>
        public static WAFramework.Preset GetDefaultPresetByComponent(Guid componentGuid)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDefaultPresetByComponent: start for component: " + componentGuid.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDefaultPresetByComponent: before GetDefaultPresetByTypeGuid from db");
            ServiceClient.WAFService.Preset metaData = client.GetDefaultPresetByTypeGuid(componentGuid, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDefaultPresetByComponent: after GetDefaultPresetByTypeGuid from db. Found preset with id: " + metaData.Id.ToString());

            return Instance.LoadPreset(metaData.Id, false);
        }
        /// <summary>
        /// True when at least one link names the preset as its child, that is, some other preset
        /// references it.
        /// </summary>
        public static bool IsPresetUsed(Guid presetId)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsPresetUsed: start for preset with id: " + presetId.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Collection<Link> links = client.GetPresetLinksByChild(presetId, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsPresetUsed: after GetPresetLinksByChild. Found: " + links.Count);
            // A null reply throws on the log line above, before this test.
            return links.Count != 0 ? true : false;
        }
        /// <summary>
        /// Leaves the decision to the service's CheckForPublicParent for this OEMID and returns its
        /// answer unchanged.
        /// </summary>
        public static bool IsPresetUsedByPublicProfile(Guid presetId)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsPresetUsedByPublicProfile: start for preset with id: " + presetId.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            bool usedByPublicProfile = client.CheckForPublicParent(presetId, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsPresetUsedByPublicProfile: after CheckForPublicParent. Found " + usedByPublicProfile.ToString());
            return usedByPublicProfile;
        }
        /// <summary>
        /// Sends both ids to the service; errors reach the caller.
        /// </summary>
        public static void RemoveAndReplacePreset(Guid removedId, Guid replacementId)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RemoveAndReplacePreset: start for removedId: " + removedId.ToString() + " and replacementId: " + replacementId.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            // The Link serves only to carry the two ids, removed one in ParentId and replacement
            // in ChildId; no LinkId, semantic or context is set.
            ServiceClient.WAFService.Link link = new ServiceClient.WAFService.Link();
            link.ParentId = removedId;
            link.ChildId = replacementId;
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RemoveAndReplacePreset: Before remove");
            client.RemovePreset(link, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RemoveAndReplacePreset: After remove");
        }
        /// <summary>
        /// Removal without a replacement; service errors reach the caller.
        /// </summary>
        public static void RemovePreset(Guid removedId)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RemovePreset: start for preset with id: " + removedId.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RemovePreset: before RemovePresetNoReplacement from db");
            client.RemovePresetNoReplacement(removedId, App.OEMID);
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RemovePreset: after RemovePresetNoReplacement from db");
        }
        /// <summary>
        /// Replaces the contents of collection with the current user's presets for one component,
        /// sorted by stored name and filtered for display. Every row is parsed with the single
        /// preset type registered for componentGuid. A null reply leaves collection untouched; an
        /// exception after the clear leaves only the presets added so far. Errors are logged, never
        /// thrown.
        /// </summary>
        public static void RefreshPresetCollection(Collection<WAFramework.Preset> collection, Guid componentGuid, bool considerVendorDefinedPresets, string semanticPath = null)
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetCollection: start for component Id: " + componentGuid.ToString());
                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetCollection: before waf service call");
                Collection<ServiceClient.WAFService.Preset> metaData =
                    client.GetPresetsByComponent(new ServiceClient.WAFService.PresetsByUserRequest
                    {
                        ComponentId = componentGuid,
                        User = new ServiceClient.WAFService.User
                        {
                            Domain = Environment.UserDomainName,
                            Name = Environment.UserName
                        }
                    }, App.OEMID, considerVendorDefinedPresets, null, App.VendorMode);
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetCollection: After GetPresetsByComponent from db");
                if (metaData != null)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetCollection: Before getting serializer for type " + componentGuid.ToString());

                    Collection<WAFramework.Preset> deserializedPresets = new Collection<WAFramework.Preset>();
                    // One serializer serves every row, so all presets returned for the component
                    // must be of that registered type.
                    XmlSerializer serializer = new XmlSerializer(Instance.Views[componentGuid].PresetType);

                    foreach (var preset in metaData)
                    {
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetCollection: Before deserializing preset with Id: " + preset.Id.ToString());
                        StringReader reader = new StringReader(preset.Data);
                        deserializedPresets.Add(serializer.Deserialize(reader) as WAFramework.Preset);
                    }
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetCollection: after all deserializations");

                    // Sorting happens before vendor presets are renamed below, so their position
                    // follows the stored name, not the shown one.
                    IOrderedEnumerable<WAFramework.Preset> sortedPresets = deserializedPresets.OrderBy(x => x.Metadata.Name);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetCollection: after sorting");

                    // Clearing before the profile load means a failure in that load leaves the
                    // collection empty.
                    collection.Clear();
                    // The profile default is loaded on every refresh with the same fixed GUID
                    // GetProfilesCount queries, and only the last filter clause reads it.
                    WAFramework.Preset profilePreset = GetDefaultPresetByComponent(Guid.Parse("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"));
                    foreach (var preset in sortedPresets)
                    {
                        // Same vendor renaming rules as in LoadPreset, applied to each listed
                        // preset.
                        if (!App.VendorMode)
                        {
                            if (preset.Creator == WAFramework.PresetCreator.Vendor && !preset.IsRoot)
                            {
                                if (!MainWindow.ConsiderVendor)
                                {
                                    preset.VendorName = preset.Metadata.Name;
                                    preset.Metadata.Name = App._resources["UseDefaultValues"] as string;
                                }
                                else
                                {
                                    if (App._resources.Contains(preset.Metadata.Name))
                                    {
                                        preset.VendorName = preset.Metadata.Name;
                                        preset.Metadata.Name = App._resources[preset.Metadata.Name] as string;
                                    }
                                }
                                if (App._resources.Contains(preset.Metadata.Description))
                                {
                                    preset.Metadata.Description = App._resources[preset.Metadata.Description] as string;
                                }
                            }
                        }
                        // Reading && before ||, a preset is listed when any one holds: vendor
                        // mode; ConsiderVendor on and the preset is not a vendor default; the
                        // preset is not vendor-created; or ConsiderVendor off, the path is exactly
                        // PROFILE + "/", and this is the first preset the profile default
                        // references under the component's semantic. So with ConsiderVendor off
                        // the only vendor preset listed is the one that profile uses, and with it
                        // on vendor defaults are never listed.
                        if (App.VendorMode ||
                                (MainWindow.ConsiderVendor && (!preset.IsDefault || preset.Creator != WAFramework.PresetCreator.Vendor))
                                || (preset.Creator != WAFramework.PresetCreator.Vendor || !MainWindow.ConsiderVendor
                                    && semanticPath == WAFramework.Semantics.PROFILE + "/"
                                        && profilePreset.References.Keys.Contains(Instance.Views[componentGuid].Semantic) && profilePreset.References[Instance.Views[componentGuid].Semantic][0].Id == preset.Id))
                        {
                            // Presets are added in sorted order, so the collection keeps the name
                            // order set above.
                            collection.Add(preset);
                        }
                    }
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetCollection: after adding all presets to collection");
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetCollection: Error - " + e.Message);
            } 
        }
        /// <summary>
        /// Maps each non-empty segment of a slash path to the GUID of the first view whose built
        /// crumb has that SemanticName, compared case-insensitively; segments without a built crumb
        /// are dropped without error. Example: "A/b/" with crumbs named "a" and "B" gives their two
        /// GUIDs in that order, and "a/x" gives only the GUID for "a".
        /// </summary>
        public ObservableCollection<Guid> GetCurrentStatePath(string semanticPath)
        {
            ObservableCollection<Guid> tmpPath = new ObservableCollection<Guid>();
            string[] path = semanticPath.Split('/');
            foreach (string semanticItem in path)
            {
                // Empty segments from leading, doubled or trailing slashes are skipped.
                if (semanticItem != "")
                {
                    foreach (var item in Instance.Views)
                    {
                        // Views without a crumb are never matched, so components hidden by the
                        // licence never enter a path.
                        if (item.Value.Crumb != null && item.Value.Crumb.SemanticName.ToLower().Equals(semanticItem.ToLower()))
                        {
                            tmpPath.Add(item.Key);
                            break;
                        }
                    }
                }
            }
            return tmpPath;
        }
        /// <summary>
        /// Walks the references below root depth-first and, for each private preset found, adds a
        /// label "&lt;crumb name&gt;: &lt;preset name&gt;" to paths and the preset itself to
        /// targets, keeping the two lists index-aligned. Presets that are not private are not
        /// listed, yet their children still are.
        /// </summary>
        public void GetSemanticPaths(WAFramework.Preset root, ObservableCollection<string> paths, ObservableCollection<WAFramework.Preset> targets, string currentPath)
        {
            foreach (KeyValuePair<string,List<WAFramework.Preset>> child in root.References)
            {
                foreach (var item in child.Value)
                {
                    string semantic = Instance.Views[item.Component].Semantic;
                    // The label reads Crumb.Name, so the component of each private preset needs a
                    // built crumb.
                    if (item.IsPrivate)
                    {
                        paths.Add(Instance.Views[item.Component].Crumb.Name + ": " + item.Metadata.Name);
                        targets.Add(item);
                    }
                    // Recursion runs for every child, private or not, so private presets at any
                    // depth are found.
                    GetSemanticPaths(item, paths, targets, currentPath + "/" + semantic);
                }
            }
        }       
        /// <summary>
        /// Passes profileId through as text and returns the service's printer list for it; errors
        /// reach the caller.
        /// </summary>
        public static Collection<string> GetPrintersWhereActiveProfile(string profileId)
        {
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }

            return client.GetPrintersForActiveProfile(profileId, App.OEMID);
        }
        /// <summary>
        /// onlyPublic is forwarded, so the service does the filtering here, whereas
        /// GetProfilesCount filters on the client.
        /// </summary>
        public static Collection<ServiceClient.WAFService.Preset> GetProfiles(bool onlyPublic)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetProfiles: start with onlyPublic = " + onlyPublic.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetProfiles: before GetAllProfiles from Db");
            return client.GetAllProfiles(App.OEMID, onlyPublic);
        }
        /// <summary>
        /// Returns the service's rows as is; nothing is deserialized.
        /// </summary>
        public static Collection<ServiceClient.WAFService.Preset> GetAllChildren(Guid parentGuid)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllChildren: start for parent with id: " + parentGuid.ToString());
            WAFServiceContract client;
            if (App.Port != null && App.Port != String.Empty)
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllChildren: before GetAllChildren from db");
            return client.GetAllChildren(parentGuid, App.OEMID);
        }
        /// <summary>
        /// Failures are logged and swallowed, so callers cannot tell whether the printers were
        /// updated.
        /// </summary>
        public static void UpdatePrintersPublicActiveProfile(Collection<string> printers, string profile)
        {
            try
            {
                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }    
                client.UpdatePrintersActiveProfile(printers, profile, App.OEMID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdatePrintersPublicActiveProfile: Error - " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Returns the service's data for the printer, or an empty PrinterProfilesData on failure
        /// rather than null, so callers need no null check.
        /// </summary>
        public static PrinterProfilesData GetPrinterActiveProfileData(string printer)
        {
            try
            {
                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
                return client.GetPrinterData(printer, App.OEMID);
            }
            catch(Exception e)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPrinterActiveProfileData: Error - " + e.Message.ToString());
                // The empty object is created with its default constructor; no fields are filled.
                return new PrinterProfilesData();
            }
        }
        /// <summary>
        /// Returns null on failure; the error is logged under the label GetVendorPresetsFlag, which
        /// is the name to search for in the log.
        /// </summary>
        public static GeneralSettings GetGeneralSettings()
        {
            try
            {
                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
                return client.GetGeneralSettings(App.OEMID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetVendorPresetsFlag: Error - " + e.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Stores profileGuid as the ActiveProfileGUID value under a per-printer key in
        /// HKEY_CURRENT_USER, below a path built from App.MajorVersion and the OEMID. Errors are
        /// logged, not thrown.
        /// </summary>
        public static void ReplaceLocalActiveProfile(string profileGuid)
        {
            try
            {
                // App.MajorVersion and App.OEMID split the settings per version and per OEMID.
                string path = "SOFTWARE\\Prilaria\\novaPDF " + App.MajorVersion + "\\" + App.OEMID;
                // Backslashes in the printer name become commas because the registry uses
                // backslash as its path separator: "\\srv\pdf" becomes ",,srv,pdf". OpenSubKey
                // returns null when the key is missing.
                RegistryKey tmpKey = Registry.CurrentUser.OpenSubKey(path + "\\" + App.RemotePrinterName.Replace('\\', ','), true);
                if (tmpKey == null)
                {
                    // The key returned by CreateSubKey is not kept; the reopen below provides the
                    // writable handle used for SetValue.
                    Registry.CurrentUser.CreateSubKey(path + "\\" + App.RemotePrinterName.Replace('\\', ','), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    tmpKey = Registry.CurrentUser.OpenSubKey(path + "\\" + App.RemotePrinterName.Replace('\\', ','), true);
                }
                // The GUID is stored as a plain string value in whatever form the caller passed
                // it.
                tmpKey.SetValue("ActiveProfileGUID", profileGuid);
            }
            catch (Exception e)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ReaplaceLocalActiveProfile: Error - " + e.Message.ToString());
            }
        }
        /// <summary>
        /// Reads the public-profile information for the remote printer, or an empty collection on
        /// any error.
        /// </summary>
        public static Collection<PrinterInfo> GetInvisibleProfiles()
        {
            try
            {
                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
                // The printer's GUID comes from the printer itself, through NovaPDFUtils.
                string userGuid = NovaPDFUtils.NovaUtil.PrinterUtils.GetPrinterGUID(App.RemotePrinterName);
                // Braces are removed before the call, so "{AB-CD}" is sent as "AB-CD".
                return client.GetPrinterPublicProfilesInfo(userGuid.Replace("{", "").Replace("}", ""), App.OEMID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetInvisibleProfiles: Error - " + e.Message.ToString());
                return new Collection<PrinterInfo>();
            }
        }
        /// <summary>
        /// Reads the printer's data value named nvUID into a 100-byte buffer, decodes it as UTF-16,
        /// trims trailing NULs and drops the first and last characters. A braced GUID of 38
        /// characters takes 76 bytes, fits, and comes back in its 36-character bare form. A value
        /// shorter than two characters makes Substring throw.
        /// </summary>
        public static string GetPrinterGUID(string printerName)
        {
            IntPtr handle;
            NovaPDFUtils.NovaUtil.PrinterUtils.OpenPrinter(printerName, out handle, IntPtr.Zero);

            uint dataType;
            // 100 bytes hold at most 50 UTF-16 characters; bytes not written stay zero, which
            // TrimEnd removes after decoding.
            byte[] guid = new byte[100];
            uint size;
            uint result = NovaPDFUtils.NovaUtil.PrinterUtils.GetPrinterData(handle, "nvUID", out dataType, guid, 100, out size);

            // The whole buffer is decoded, not just the size returned, which is why trailing NULs
            // must be trimmed.
            string strGuid = System.Text.Encoding.Unicode.GetString(guid);
            strGuid = strGuid.TrimEnd('\0');
            NovaPDFUtils.NovaUtil.PrinterUtils.ClosePrinter(handle);
            // Substring(1, Length - 2) strips one character from each end, the braces in a braced
            // GUID.
            return strGuid.Substring(1, strGuid.Length - 2);
        }
        #endregion

        #region OAuth methods
        /// <summary>
        /// Stores two tokens for the preset on the service, passing the access token and then the
        /// refresh token to SetPresetTokens. Errors are logged and swallowed.
        /// </summary>
        public void SavePresetTokens(Guid presetGuid, string accessToken, string refreshToken)
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePresetTokens: Start");
                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
                client.SetPresetTokens(App.OEMID, presetGuid, accessToken, refreshToken);
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SavePresetTokens: End");
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SavePresetTokens: Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service's token pair for the preset, or null on any error.
        /// </summary>
        public KeyValuePair<string, string>? GetPresetTokens(Guid presetGuid)
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPresetTokens: Start");

                WAFServiceContract client;
                if (App.Port != null && App.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
                // The End trace is written before the service call, so seeing it in the log does
                // not show that the call returned.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPresetTokens: End");

                return client.GetPresetTokens(App.OEMID, presetGuid);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPresetTokens: Error - " + ex.Message);
                return null;
            }
        }
        #endregion

    }
}
