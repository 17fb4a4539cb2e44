/*
 * Edits an after-save action preset: the application file to launch, its command-line parameters,
 * a user name and password, a RunType mode and a run-from-shell flag. InternalLoadData copies the
 * current preset into six view properties and InternalStoreData copies them back, so both methods
 * must cover the same fields. The password is held encrypted in the preset and in plain text only
 * in PasswordView, decrypted on load and encrypted on store with the same key constant.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents.Serialization;
using System.Windows.Markup;
using WAFramework;
using NovaPDFComponent;
using CryptUtil;

namespace NovaPDFComponent.AfterSaveActionComponentNamespace
{
	public class AfterSaveActionComponent : Component
	{
       

        public AfterSaveActionComponent()
        {
            // Fixed identifier, the same for every instance of this component.
            GUID = new Guid("{8C373EFD-5FD6-4df6-BA79-5C1861059BF6}");
        }


        protected override void InternalInitView()
        {
            
        }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            // CurrentPreset must be an AfterSaveActionPreset; with any other type the as-cast
            // yields null and the following line throws NullReferenceException.
            AfterSaveActionPreset p = this.CurrentPreset as AfterSaveActionPreset;           
            ApplicationFileView = p.ApplicationFile;
            UserNameView = p.UserName;
            // Decrypts the stored password for display; InternalStoreData re-encrypts it with the
            // same key constant, so the two calls must stay paired.
            PasswordView = CryptUtil.NovaCryptUtil.DecryptString(p.Password, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            CommandLineParametersView = p.CommandLineParameters;
            RunAsView =p.RunAs;
            RunFromShellView = p.RunFromShell;
        }


        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            AfterSaveActionPreset p = this.CurrentPreset as AfterSaveActionPreset;
            p.ApplicationFile = ApplicationFileView;
            p.UserName= UserNameView;
            // Only ciphertext reaches the preset, while the plain text stays in PasswordView.
            p.Password=CryptUtil.NovaCryptUtil.EncryptString(PasswordView, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            p.CommandLineParameters = CommandLineParametersView;
            p.RunAs=RunAsView;
            p.RunFromShell = RunFromShellView;

        }

        public override Preset CreateDefaultPresetInstance()
        {
            Preset p = new AfterSaveActionPreset();
            // Default() fills in the preset's default values before it is handed back as the base
            // Preset type.
            p.Default();
            return p;
        }

        public override Type GetPresetType()
        {
            // Must match the concrete type created above and the type that load and store cast
            // CurrentPreset to.
            return typeof(AfterSaveActionPreset);
        }

        string _applicationFileView = null;
        public string ApplicationFileView
        {
            get
            {
                return _applicationFileView;
            }
            set
            {
                // Each view setter stores the value and then passes its own property name to
                // NotifyPropertyChanged and OnRefresh; renaming a property without updating its
                // string breaks that notification.
                _applicationFileView = value;
                NotifyPropertyChanged("ApplicationFileView");
                OnRefresh("ApplicationFileView");
            }
        }

        string _userNameView = null;
        public string UserNameView
        {
            get
            {
                return _userNameView;
            }
            set
            {
                _userNameView = value;
                NotifyPropertyChanged("UserNameView");
                OnRefresh("UserNameView");
            }
        }

        string _passwordView = null;
        public string PasswordView
        {
            get
            {
                return _passwordView;
            }
            set
            {
                _passwordView = value;
                NotifyPropertyChanged("PasswordView");
                OnRefresh("PasswordView");
            }
        }

        string _commandLineParametersView = null;
        public string CommandLineParametersView
        {
            get
            {
                return _commandLineParametersView;
            }
            set
            {
                _commandLineParametersView = value;
                NotifyPropertyChanged("CommandLineParametersView");
                OnRefresh("CommandLineParametersView");
            }
        }

        /// <summary>
        /// Not initialised, so it holds RunType's default (zero) value until InternalLoadData sets
        /// it.
        /// </summary>
        RunType _runAsView;
        public RunType RunAsView
        {
            get
            {
                return _runAsView;
            }
            set
            {
                _runAsView = value;
                NotifyPropertyChanged("RunAsView");
                OnRefresh("RunAsView");
            }
        }

        bool _runFromShellView = false;
        public bool RunFromShellView
        {
            get
            {
                return _runFromShellView;
            }
            set
            {
                _runFromShellView = value;
                NotifyPropertyChanged("RunFromShellView");
                OnRefresh("RunFromShellView");
            }
        }
    }
}
