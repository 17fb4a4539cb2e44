/*
 * Backs a save-options settings page: it copies a SaveOptionsPreset into bindable view properties
 * and writes them back. InternalInitView fills the combo lists from resources and LocationManager,
 * so it must run before InternalLoadData, which reads the preset and indexes into those lists;
 * InternalStoreData reverses the mapping. The password is decrypted on load and encrypted on store
 * with a fixed key constant. Groups of bool properties act as radio buttons: selecting one clears
 * the others, and deselections notify with StoreEnabled temporarily off. Choosing location index 1
 * asks for confirmation, then forces prompt type None and a custom folder.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

using WAFramework;
using NovaPDFUtils.NovaUtil;
using CryptUtil;
using CustomControls;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    public class SaveOptionsComponent:Component
    {
        private const string _fileAtomName = "FileName";
        private const string _folderAtomName = "Folder";
        /// <summary>
        /// Static, so each new SaveOptionsComponent replaces the dictionary that every instance
        /// reads for captions, folder names and file-exists labels.
        /// </summary>
        public static ResourceDictionary _resources;

        #region Properties
        
        /// <summary>
        /// Radio-group flags for the prompt dialog type; the setters keep at most one of the four
        /// true, and InternalStoreData picks the first true one in this order.
        /// </summary>
        bool _promptSaveNoneView;
        bool _promptSaveBasicView;
        bool _promptSaveExtendedView;
        bool _promptSaveOsView;
        /// <summary>
        /// Static flag reset to false at the start of every LocationView set and set to true only
        /// when the user answers no to the location dialog.
        /// </summary>
        public static bool changeBack;

        /// <summary>
        /// PromptSaveBasicView, PromptSaveExtendedView and PromptSaveOsView read
        /// _locationView.Index, so this must be assigned (InternalInitView does so) before those
        /// setters run.
        /// </summary>
        ComboData _locationView;
        List<ComboData> _locationListView;

        List<string> _folderStaticListView;
        string _selectedFolderView;
        /// <summary>
        /// 0, 1 and 2 are the documents, current and last folder entries of FolderStaticListView; 3
        /// means a custom path typed into SelectedFolderView.
        /// </summary>
        int _selectedFolderTypeView;

        string _fileNameView;

        string _userNameView;
        string _passwordView;

        /// <summary>
        /// Radio-group flags for what happens when the target file exists; only FileExistsNameView
        /// uses _fileExistsNameSelectedView to choose the exact action.
        /// </summary>
        bool _fileExistsOverwriteView;
        bool _fileExistsPromptSaveView;
        bool _fileExistsNothingView;
        bool _fileExistsNameView;

        List<ComboData> _fileExistsNameListView;
        ComboData _fileExistsNameSelectedView;
        string _pdfPasswordView;
        int _inserPageView;

        #endregion

        #region Init

        public SaveOptionsComponent()
            : base()
        {
            // Same value the SaveOptionsPreset constructors assign to Component, linking the
            // component to its preset type.
            GUID = new Guid("{AE0E11BD-7E16-42aa-94DE-CC8D98B547D9}");
            
            _resources = new ResourceDictionary();
            // Relative component URI into this assembly's XAML resource dictionary; every
            // _resources["..."] lookup in this class reads from it.
            _resources.Source = new Uri("/NovaPDFComponent;component/SaveOptionsComponent/saveoptionsresources.xaml", UriKind.Relative);
        }

        /// <summary>
        /// Lists are built only the first time (null checks), but LocationView is reset to the
        /// first location on every call; an empty location list would make the [0] access throw.
        /// </summary>
        protected override void InternalInitView()
        {
            if (LocationListView == null)
            {
                LocationListView = LocationManager.GetLocations();
            }
            // Goes through the LocationView setter, so this also sets PredefinedSelectedValue and
            // raises a refresh.
            LocationView = LocationListView[0];

            // The order of these three entries gives folder-type indexes 0, 1 and 2, which
            // SelectedFolderView and SelectedFolderTypeView map back and forth.
            if (_folderStaticListView == null)
            {
                FolderStaticListView = new List<string>();
                FolderStaticListView.Add(_resources["FolderTypesDocumentsFolder"].ToString());
                FolderStaticListView.Add(_resources["FolderTypesCurrentFolder"].ToString());
                FolderStaticListView.Add(_resources["FolderTypesLastFolder"].ToString());
            }

            if (_fileExistsNameListView == null)
            {
                // Each ComboData carries the FileExistsActionTypes value as its Index, which
                // InternalStoreData casts back; positions 0, 1 and 2 are what InternalLoadData
                // selects for AutoNumberNew, AppendDate and AutoNumberExisting.
                FileExistsNameListView = new List<ComboData>();
                FileExistsNameListView.Add(new ComboData((int)FileExistsActionTypes.AutoNumberNew, _resources["FileExistsActionTypesAutoNumberNew"].ToString()));
                FileExistsNameListView.Add(new ComboData((int)FileExistsActionTypes.AppendDate, _resources["FileExistsActionTypesAppendDate"].ToString()));
                FileExistsNameListView.Add(new ComboData((int)FileExistsActionTypes.AutoNumberExisting, _resources["FileExistsActionTypesAutoNumberExisting"].ToString()));
                FileExistsNameSelectedView = FileExistsNameListView[0];
            }
        }

        /// <summary>
        /// Copies the preset into the view properties; expects CurrentPreset to be a
        /// SaveOptionsPreset, since the as cast yields null otherwise and the first member access
        /// throws.
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            SaveOptionsPreset tempPreset = CurrentPreset as SaveOptionsPreset;

            // Only the matching flag is set to true; its setter clears the other three. A value
            // outside these four cases leaves the flags as they were.
            switch (tempPreset.PromptSaveType)
            {
                case PromptSaveDialogTypes.None:
                    // At this point the Basic, Extended and Os setters still check the location
                    // held from before the load, because LocationView is only set at the end of
                    // this method.
                    PromptSaveNoneView = true;
                    break;
                case PromptSaveDialogTypes.Basic:
                    PromptSaveBasicView = true;
                    break;
                case PromptSaveDialogTypes.Extended:
                    PromptSaveExtendedView = true;
                    break;
                case PromptSaveDialogTypes.Os:
                    PromptSaveOsView = true;
                    break;
            }


            SelectedFolderView = tempPreset.SelectedFolder;
            
            FileNameView = tempPreset.FileName;

            UserNameView = tempPreset.UserName;
            // The preset keeps the password encrypted; the view holds plain text, and
            // InternalStoreData encrypts it again with the same key constant.
            PasswordView = NovaCryptUtil.DecryptString(tempPreset.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);

            // Overwrite, PromptSave and DoNotSave still reset the name combo to entry 0 so it
            // shows a value; the three naming actions select their own list position.
            switch (tempPreset.FileExistsAction)
            {
                case FileExistsActionTypes.Overwrite:
                    FileExistsOverwriteView = true;
                    FileExistsNameSelectedView = FileExistsNameListView[0];
                    break;
                case FileExistsActionTypes.PromptSave:
                    FileExistsPromptSaveView = true;
                    FileExistsNameSelectedView = FileExistsNameListView[0];
                    break;
                case FileExistsActionTypes.DoNotSave:
                    FileExistsNothingView = true;
                    FileExistsNameSelectedView = FileExistsNameListView[0];
                    break;
                case FileExistsActionTypes.AutoNumberNew:
                    FileExistsNameView = true;
                    FileExistsNameSelectedView = FileExistsNameListView[0];
                    
                    break;
                case FileExistsActionTypes.AppendDate:
                    FileExistsNameView = true;
                     FileExistsNameSelectedView = FileExistsNameListView[1];
                    break;
                case FileExistsActionTypes.AutoNumberExisting:
                    FileExistsNameView = true;
                    FileExistsNameSelectedView = FileExistsNameListView[2];
                    break;
            }

            SelectedFolderTypeView = tempPreset.SelectedFolderType;
            
            // The enum's numeric value is used as a list position, so LocationListView must be
            // ordered by LocationType value; e.g. a Location of 2 picks the third entry and runs
            // the LocationView setter's checks.
            LocationView = LocationListView[(int)tempPreset.Location];
        }

        /// <summary>
        /// Reverse of InternalLoadData. If no flag in a group is true, the matching preset value is
        /// left unchanged.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            SaveOptionsPreset tempPreset = CurrentPreset as SaveOptionsPreset;

            if (PromptSaveNoneView) { tempPreset.PromptSaveType = PromptSaveDialogTypes.None; }
            else if (PromptSaveBasicView) { tempPreset.PromptSaveType = PromptSaveDialogTypes.Basic; }
            else if (PromptSaveExtendedView) { tempPreset.PromptSaveType = PromptSaveDialogTypes.Extended; }
            else if (PromptSaveOsView) { tempPreset.PromptSaveType = PromptSaveDialogTypes.Os; }
            
            tempPreset.SelectedFolder = SelectedFolderView;
            
            tempPreset.FileName = FileNameView;
            
            tempPreset.UserName = UserNameView;
            // Encrypted with the same fixed key that InternalLoadData uses to decrypt.
            tempPreset.Password = NovaCryptUtil.EncryptString(PasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);

            if (FileExistsOverwriteView) { tempPreset.FileExistsAction = FileExistsActionTypes.Overwrite; }
            else if (FileExistsPromptSaveView) { tempPreset.FileExistsAction = FileExistsActionTypes.PromptSave; }
            else if (FileExistsNothingView) { tempPreset.FileExistsAction = FileExistsActionTypes.DoNotSave; }
            else if (FileExistsNameView) 
            {
                   // The selected entry's Index already holds the enum value, e.g. the AppendDate
                   // entry stores FileExistsActionTypes.AppendDate.
                   tempPreset.FileExistsAction =(FileExistsActionTypes)_fileExistsNameSelectedView.Index;
            }
            
            tempPreset.SelectedFolderType = SelectedFolderTypeView;
            
            // Uses the entry's Index, while InternalLoadData uses the list position; the two agree
            // only if each location's Index equals its position.
            tempPreset.Location = (LocationType) LocationView.Index;
        }

        /// <summary>
        /// Returns a new preset filled by Default(), not a copy of any existing one.
        /// </summary>
        public override Preset CreateDefaultPresetInstance()
        {
            SaveOptionsPreset tempPreset = new SaveOptionsPreset();
            tempPreset.Default();
            return tempPreset;
        }

        public override Type GetPresetType()
        {
            return typeof(SaveOptionsPreset);
        }

        #endregion Init

        #region Properties

        /// <summary>
        /// Setting true clears the other three prompt flags through their setters; their false path
        /// only notifies, so there is no recursion back into this one.
        /// </summary>
        public bool PromptSaveNoneView
        {
            get { return _promptSaveNoneView; }
            set
            {
                _promptSaveNoneView = value;
                if (_promptSaveNoneView)
                {
                    PromptSaveBasicView = false;
                    PromptSaveExtendedView = false;
                    PromptSaveOsView = false;

                    NotifyPropertyChanged("PromptSaveNoneView");
                }
                else
                {
                    // The deselect notification is raised while StoreEnabled is false, and the
                    // previous value is put back afterwards; only the notification for the newly
                    // selected button runs with StoreEnabled unchanged.
                    bool Stored = StoreEnabled;
                    StoreEnabled = false;
                    NotifyPropertyChanged("PromptSaveNoneView");
                    StoreEnabled = Stored;
                }
            }
        }

        public bool PromptSaveBasicView
        {
            get { return _promptSaveBasicView; }
            set
            {
                // With location index 1 selected, selecting Basic while StoreEnabled is true is
                // refused: a message is shown and prompt type None is forced instead, leaving
                // _promptSaveBasicView unchanged. Setting false, or setting it while StoreEnabled
                // is off (as during loading), skips this check.
                if ((_locationView.Index == 1) && (value) &&(StoreEnabled)){
                    MessageBoxWindow popupWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.OkCancel);
                    popupWindow.MessageCaption = _resources["WindowTitle"].ToString();
                    popupWindow.MessageText = _resources["LocationMessage"].ToString();

                    if (GlobalValues.ContainsKey("MainWindow"))
                    {
                        popupWindow.Owner = GlobalValues["MainWindow"] as Window;
                        popupWindow.Icon = (GlobalValues["MainWindow"] as Window).Icon;
                    }

                    // The dialog result is ignored; OK and Cancel both lead to None being
                    // selected.
                    popupWindow.ShowDialog();
                    // None is selected with StoreEnabled off; it is then set back to true, which
                    // was its value because the condition above required it.
                    StoreEnabled = false;
                    PromptSaveNoneView = true;
                    StoreEnabled = true;
                    return;
                }
              
                    _promptSaveBasicView = value;
                    if (_promptSaveBasicView)
                    {
                        PromptSaveNoneView = false;
                        PromptSaveExtendedView = false;
                        PromptSaveOsView = false;

                        NotifyPropertyChanged("PromptSaveBasicView");
                    }
                    else
                    {
                        bool Stored = StoreEnabled;
                        StoreEnabled = false;
                        NotifyPropertyChanged("PromptSaveBasicView");
                        StoreEnabled = Stored;
                    }
            }
        }

        public bool PromptSaveExtendedView
        {
            get { return _promptSaveExtendedView; }
            set
            {
                // Same refusal as PromptSaveBasicView for location index 1, written as nested
                // checks; a false value falls through to the normal path.
                if (_locationView.Index == 1 && StoreEnabled)
                {
                    if (value)
                    {
                        MessageBoxWindow popupWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.OkCancel);
                        popupWindow.MessageCaption = _resources["WindowTitle"].ToString();
                        popupWindow.MessageText = _resources["LocationMessage"].ToString();

                        if (GlobalValues.ContainsKey("MainWindow"))
                        {
                            popupWindow.Owner = GlobalValues["MainWindow"] as Window;
                            popupWindow.Icon = (GlobalValues["MainWindow"] as Window).Icon;
                        }

                        popupWindow.ShowDialog();
                        StoreEnabled = false;
                        PromptSaveNoneView = true;
                        StoreEnabled = true;
                        return;
                    }
                }

                _promptSaveExtendedView = value;
                if (_promptSaveExtendedView)
                {
                    PromptSaveNoneView = false;
                    PromptSaveBasicView = false;
                    PromptSaveOsView = false;

                    NotifyPropertyChanged("PromptSaveExtendedView");
                }
                else
                {
                    bool Stored = StoreEnabled;
                    StoreEnabled = false;
                    NotifyPropertyChanged("PromptSaveExtendedView");
                    StoreEnabled = Stored;
                }
            }
        }

        public bool PromptSaveOsView
        {
            get { return _promptSaveOsView; }
            set
            {
                // Same refusal as PromptSaveBasicView for location index 1.
                if ((_locationView.Index == 1) && (value) && (StoreEnabled))
                {
                    MessageBoxWindow popupWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.OkCancel);
                    popupWindow.MessageCaption = _resources["WindowTitle"].ToString();
                    popupWindow.MessageText = _resources["LocationMessage"].ToString();

                    if (GlobalValues.ContainsKey("MainWindow"))
                    {
                        popupWindow.Owner = GlobalValues["MainWindow"] as Window;
                        popupWindow.Icon = (GlobalValues["MainWindow"] as Window).Icon;
                    }

                    popupWindow.ShowDialog();
                    StoreEnabled = false;
                    PromptSaveNoneView = true;
                    StoreEnabled = true;
                    return;
                }

                _promptSaveOsView = value;
                if (_promptSaveOsView)
                {
                    PromptSaveNoneView = false;
                    PromptSaveBasicView = false;
                    PromptSaveExtendedView = false;

                    NotifyPropertyChanged("PromptSaveOsView");
                }
                else
                {
                    bool Stored = StoreEnabled;
                    StoreEnabled = false;
                    NotifyPropertyChanged("PromptSaveOsView");
                    StoreEnabled = Stored;
                }
            }
        }

        /// <summary>
        /// Three paths: index 1 with StoreEnabled asks a yes/no question; index 1 without
        /// StoreEnabled is accepted silently with no OnRefresh; any other index is accepted with a
        /// refresh.
        /// </summary>
        public ComboData LocationView
        {
            get { return _locationView; }
            set
            {
                        changeBack = false;
                        if (value.Index == 1)
                        {
                            if (StoreEnabled)
                            {
                                MessageBoxWindow popupWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.YesNoQuestion, MessageBoxWindow.BoxType.YesNo);
                                popupWindow.MessageCaption = _resources["WindowTitle"].ToString();
                                popupWindow.MessageText = _resources["LocationMessage"].ToString();

                                if (GlobalValues.ContainsKey("MainWindow"))
                                {
                                    popupWindow.Owner = GlobalValues["MainWindow"] as Window;
                                    popupWindow.Icon = (GlobalValues["MainWindow"] as Window).Icon;
                                }

                                // On Yes, the folder is switched to a custom empty path and prompt
                                // type None is forced before the new location is stored. On No,
                                // _locationView keeps its old value, nothing is notified, and
                                // changeBack records the refusal.
                                if (popupWindow.ShowDialog() == true)
                                {
                                    if (SelectedFolderTypeView != 3)
                                    {
                                        // Clearing the text first makes the SelectedFolderView
                                        // setter fall through to type 3; setting type 3 afterwards
                                        // matches no case in the SelectedFolderTypeView switch, so
                                        // the folder text stays empty.
                                        SelectedFolderView = String.Empty;
                                        SelectedFolderTypeView = 3;
                                    }


                                    // Runs before _locationView changes, though the None setter
                                    // does not check the location either way.
                                    PromptSaveNoneView = true;
                                    _locationView = value;
                                    // PredefinedSelectedValue receives the index as decimal text,
                                    // e.g. "2".
                                    PredefinedSelectedValue = _locationView.Index.ToString();
                                    NotifyPropertyChanged("LocationView");
                                    // This refresh string has no trailing semicolon, unlike the
                                    // one sent for other indexes.
                                    OnRefresh("LocationView;" + _locationView.Name + ";" + _locationView.Source);

                                }
                                else
                                {
                                    changeBack = true;
                                }
                            }
                            else
                            {
                                _locationView = value;
                                PredefinedSelectedValue = _locationView.Index.ToString();
                                NotifyPropertyChanged("LocationView");
                            }                           
                        }
                        else
                        {
                          
                            _locationView = value;
                            PredefinedSelectedValue = _locationView.Index.ToString();
                            NotifyPropertyChanged("LocationView");
                            OnRefresh("LocationView;" + _locationView.Name + ";" + _locationView.Source + ";");
                        }
            }
        }

        public List<ComboData> LocationListView
        {
            get { return _locationListView; }
            set
            {
                _locationListView = value;
                NotifyPropertyChanged("LocationListView");
                OnRefresh("LocationListView");
            }
        }

        public List<string> FolderStaticListView
        {
            get { return _folderStaticListView; }
            set
            {
                _folderStaticListView = value;
                NotifyPropertyChanged("FolderStaticListView");
                OnRefresh("FolderStaticListView");
            }
        }

        /// <summary>
        /// Matches the text against the three localized folder names. A match sets the type field
        /// directly, not through SelectedFolderTypeView, which keeps the two setters from calling
        /// each other endlessly. Any other text counts as custom type 3 with an empty
        /// PredefinedSelectedValue.
        /// </summary>
        public string SelectedFolderView
        {
            get { return _selectedFolderView; }
            set
            {
                _selectedFolderView = value;

                if (_selectedFolderView == _resources["FolderTypesDocumentsFolder"].ToString())
                {
                    _selectedFolderTypeView = 0;
                    // The enum member name, e.g. "DocumentsFolder", not the localized display
                    // text.
                    PredefinedSelectedValue = FolderTypes.DocumentsFolder.ToString();
                }
                else if (_selectedFolderView == _resources["FolderTypesCurrentFolder"].ToString())
                {
                    _selectedFolderTypeView = 1;
                    PredefinedSelectedValue = FolderTypes.CurrentFolder.ToString();
                }
                else if (_selectedFolderView == _resources["FolderTypesLastFolder"].ToString())
                {
                    _selectedFolderTypeView = 2;
                    PredefinedSelectedValue = FolderTypes.LastFolder.ToString();
                }
                else
                {
                    _selectedFolderTypeView = 3;
                    PredefinedSelectedValue = String.Empty;
                }
                
                NotifyPropertyChanged("SelectedFolderView");
                OnRefresh("SelectedFolderView");
            }
        }

        /// <summary>
        /// For types 0 to 2 the folder text is replaced with the localized name, and its setter
        /// derives the same type and PredefinedSelectedValue again. Type 3 or any other value
        /// matches no case, so the folder text and PredefinedSelectedValue stay unchanged.
        /// </summary>
        public int SelectedFolderTypeView
        {
            get { return _selectedFolderTypeView; }
            set
            {
                _selectedFolderTypeView = value;

                switch (_selectedFolderTypeView)
                {
                    case 0:
                        SelectedFolderView = _resources["FolderTypesDocumentsFolder"].ToString();
                        PredefinedSelectedValue = FolderTypes.DocumentsFolder.ToString();
                        break;
                    case 1:
                        SelectedFolderView = _resources["FolderTypesCurrentFolder"].ToString();
                        PredefinedSelectedValue = FolderTypes.CurrentFolder.ToString();
                        break;
                    case 2:
                        SelectedFolderView = _resources["FolderTypesLastFolder"].ToString();
                        PredefinedSelectedValue = FolderTypes.LastFolder.ToString();
                        break;
                }

                NotifyPropertyChanged("SelectedFolderTypeView");
                OnRefresh("SelectedFolderTypeView");
            }
        }

        public string FileNameView
        {
            get { return _fileNameView; }
            set
            {
                _fileNameView = value;

                NotifyPropertyChanged("FileNameView");
                OnRefresh("FileNameView");
            }
        }

        public string UserNameView
        {
            get { return _userNameView; }
            set 
            {
                _userNameView = value;
                NotifyPropertyChanged("UserNameView");
                OnRefresh("UserNameView");
            }
        }
        
        /// <summary>
        /// Holds the decrypted password; only InternalStoreData encrypts it back into the preset.
        /// </summary>
        public string PasswordView
        {
            get { return _passwordView; }
            set 
            {
                _passwordView = value;
                NotifyPropertyChanged("PasswordView");
                OnRefresh("PasswordView");
            }
        }

        /// <summary>
        /// Radio group behaving like the prompt flags: selecting clears the other three through
        /// their setters, and deselecting notifies with StoreEnabled temporarily off. There is no
        /// location check in this group.
        /// </summary>
        public bool FileExistsOverwriteView
        {
            get { return _fileExistsOverwriteView; }
            set
            {
                _fileExistsOverwriteView = value;
                if (_fileExistsOverwriteView)
                {
                    FileExistsPromptSaveView = false;
                    FileExistsNothingView = false;
                    FileExistsNameView = false;

                    NotifyPropertyChanged("FileExistsOverwriteView");
                }
                else
                {
                    bool Stored = StoreEnabled;
                    StoreEnabled = false;
                    NotifyPropertyChanged("FileExistsOverwriteView");
                    StoreEnabled = Stored;
                }

            }
        }

        public bool FileExistsPromptSaveView
        {
            get { return _fileExistsPromptSaveView; }
            set
            {
                _fileExistsPromptSaveView = value;
                if (_fileExistsPromptSaveView)
                {
                    FileExistsOverwriteView = false;
                    FileExistsNothingView = false;
                    FileExistsNameView = false;

                    NotifyPropertyChanged("FileExistsPromptSaveView");
                }
                else
                {
                    bool Stored = StoreEnabled;
                    StoreEnabled = false;
                    NotifyPropertyChanged("FileExistsPromptSaveView");
                    StoreEnabled = Stored;
                }

            }
        }

        public bool FileExistsNothingView
        {
            get { return _fileExistsNothingView; }
            set
            {
                _fileExistsNothingView = value;
                if (_fileExistsNothingView)
                {
                    FileExistsPromptSaveView = false;
                    FileExistsOverwriteView = false;
                    FileExistsNameView = false;

                    NotifyPropertyChanged("FileExistsNothingView");
                }
                else
                {
                    bool Stored = StoreEnabled;
                    StoreEnabled = false;
                    NotifyPropertyChanged("FileExistsNothingView");
                    StoreEnabled = Stored;
                }

            }
        }

        /// <summary>
        /// True means the exact action comes from FileExistsNameSelectedView when storing.
        /// </summary>
        public bool FileExistsNameView
        {
            get { return _fileExistsNameView; }
            set
            {
                _fileExistsNameView = value;
                if (_fileExistsNameView)
                {
                    FileExistsPromptSaveView = false;
                    FileExistsOverwriteView = false;
                    FileExistsNothingView = false;

                    NotifyPropertyChanged("FileExistsNameView");
                }
                else
                {
                    bool Stored = StoreEnabled;
                    StoreEnabled = false;
                   NotifyPropertyChanged("FileExistsNameView");
                   StoreEnabled = Stored;
                }

            }
        }

        public List<ComboData> FileExistsNameListView
        {
            get { return _fileExistsNameListView; }
            set
            {
                _fileExistsNameListView = value;
                NotifyPropertyChanged("FileExistsNameListView");
                OnRefresh("FileExistsNameListView");
            }
        }

        /// <summary>
        /// PredefinedSelectedValue gets the enum member name of the selected Index, e.g.
        /// "AppendDate"; assigning null would throw on the .Index access.
        /// </summary>
        public ComboData FileExistsNameSelectedView
        {
            get { return _fileExistsNameSelectedView; }
            set
            {
                _fileExistsNameSelectedView = value;
                PredefinedSelectedValue = ((FileExistsActionTypes)_fileExistsNameSelectedView.Index).ToString();
                NotifyPropertyChanged("FileExistsNameSelectedView");
                OnRefresh("FileExistsNameSelectedView");
            }
        }

        #endregion Properties

        /// <summary>
        /// Neither InternalLoadData nor InternalStoreData reads or writes this property; it only
        /// holds the value and notifies.
        /// </summary>
        public string PDFPasswordView
        {
            get
            {
                return _pdfPasswordView;
            }
            set
            {
                _pdfPasswordView = value;
                NotifyPropertyChanged("PDFPasswordView");
                OnRefresh("PDFPasswordView");
            }
        }


        /// <summary>
        /// Like PDFPasswordView, this is not copied to or from the preset by this component.
        /// </summary>
        public int InsertPageView
        {
            get
            {
                return _inserPageView;
            }
            set
            {
                _inserPageView = value;
                NotifyPropertyChanged("InsertPageView");
                OnRefresh("InsertPageView");
            }
        }
    }

    /// <summary>
    /// Serializable data record for this component's settings; Password holds the encrypted form
    /// written by InternalStoreData.
    /// </summary>
    [Serializable]
    public class SaveOptionsPreset:Preset
    {
        private PromptSaveDialogTypes _promptSaveType;
        private LocationType _location;
       
        private string _selectedFolder;

        private string _fileName;

        private string _userName;
        private string _password;

        private FileExistsActionTypes _fileExistsAction;

        private int _selectedFolderType;

        public SaveOptionsPreset():base()
        {
            Component = new Guid("{AE0E11BD-7E16-42aa-94DE-CC8D98B547D9}");
        }

        /// <summary>
        /// Copies the eight settings from fromPreset, which must be a SaveOptionsPreset or the as
        /// cast yields null and the first access throws. The strings are copied by reference, which
        /// is safe because strings are immutable.
        /// </summary>
        public SaveOptionsPreset(Preset fromPreset) : base(fromPreset)
        {
            Component = new Guid("{AE0E11BD-7E16-42aa-94DE-CC8D98B547D9}");
            SaveOptionsPreset TempPreset = fromPreset as SaveOptionsPreset;

            PromptSaveType = TempPreset.PromptSaveType;
            SelectedFolder = TempPreset.SelectedFolder;
            FileName = TempPreset.FileName;
            UserName = TempPreset.UserName;
            Password = TempPreset.Password;
            FileExistsAction = TempPreset.FileExistsAction;

            SelectedFolderType = TempPreset.SelectedFolderType;

            Location = TempPreset.Location;
           
        }

        /// <summary>
        /// Defaults are Basic prompt, documents folder type 0, overwrite on existing file and the
        /// Desktop location. The empty SelectedFolder is replaced by the documents-folder text when
        /// loaded, because type 0 rewrites it.
        /// </summary>
        public override void Default()
        {
            PromptSaveType = PromptSaveDialogTypes.Basic;
            SelectedFolder = "";
            FileName = MacroTemplates.DocumentName;
            UserName = "";
            Password = "";
            FileExistsAction = FileExistsActionTypes.Overwrite;

            SelectedFolderType = 0;

            Location = LocationType.Desktop;
        }

        #region Properties

        public PromptSaveDialogTypes PromptSaveType
        {
            get
            {
                return _promptSaveType;
            }
            set
            {
                _promptSaveType= value;
            }
        }

        public LocationType Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
            }
        }

        public string SelectedFolder
        {
            get
            {
                return _selectedFolder;
            }
            set
            {
                _selectedFolder = value;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        public FileExistsActionTypes FileExistsAction
        {
            get
            {
                return _fileExistsAction;
            }
            set
            {
                _fileExistsAction= value;
            }
        }

        public int SelectedFolderType
        {
            get { return _selectedFolderType; }
            set { _selectedFolderType = value; }
        }
        #endregion Properties

    }
}
