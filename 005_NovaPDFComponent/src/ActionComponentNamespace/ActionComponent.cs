/*
 * Keeps an editable copy of one action's settings and moves it between the current ActionPreset
 * and a set of bindable view properties. InternalLoadData copies the preset's six values into the
 * view properties. Each of those setters raises a change notification and a refresh.
 * InternalStoreData copies the view values back into the same preset object.
 * CreateDefaultPresetInstance and GetPresetType tell the WAFramework base which preset class this
 * component works with and how to build a fresh one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.ActionComponentNamespace
{
    public class ActionComponent : WAFramework.Component
    {
        #region ComponentViews

        /// <summary>
        /// Backing fields for the view properties; they hold the edited values between a load and a
        /// store, and the preset itself does not change until InternalStoreData runs.
        /// </summary>
        private string _actioNameView;
        private int _executionIndexView;
        private FailActionType _failActionView;
        private bool _showSettingsDlgView;
        private bool _executeView;
        private bool _allowRemovalView;

        #endregion

        #region ComponentViews Properties

        /// <summary>
        /// Each setter has no equality check, so even assigning the current value raises
        /// NotifyPropertyChanged and then OnRefresh, both keyed by the literal property name, which
        /// must match exactly.
        /// </summary>
        public string ActionNameView
        {
            get { return _actioNameView; }
            set
            {
                _actioNameView = value;
                NotifyPropertyChanged("ActionNameView");
                OnRefresh("ActionNameView");
            }
        }

        public int ExecutionIndexView
        {
            get { return _executionIndexView; }
            set
            {
                _executionIndexView = value;
                NotifyPropertyChanged("ExecutionIndexView");
                OnRefresh("ExecutionIndexView");
            }
        }

        public FailActionType FailActionView
        {
            get { return _failActionView; }
            set
            {
                _failActionView = value;
                NotifyPropertyChanged("FailActionView");
                OnRefresh("FailActionView");
            }
        }

        public bool ShowSettingsDlgView
        {
            get { return _showSettingsDlgView; }
            set
            {
                _showSettingsDlgView = value;
                NotifyPropertyChanged("ShowSettingsDlgView");
                OnRefresh("ShowSettingsDlgView");
            }
        }

        public bool ExecuteView
        {
            get { return _executeView; }
            set
            {
                _executeView = value;
                NotifyPropertyChanged("ExecuteView");
                OnRefresh("ExecuteView");
            }
        }

        public bool AllowRemovalView
        {
            get { return _allowRemovalView; }
            set
            {
                _allowRemovalView = value;
                NotifyPropertyChanged("AllowRemovalView");
                OnRefresh("AllowRemovalView");
            }
        }

        #endregion

        public ActionComponent()
        {
            // Fixed identity for this component type; every instance sets the same GUID.
            GUID = new Guid("{C3111DB9-272C-4FE1-A8A8-DAF487CD6AFC}");
        }

        /// <summary>
        /// No view setup is needed beyond what the base class does.
        /// </summary>
        protected override void InternalInitView()
        {
        }

        protected override void InternalLoadData()
        {
            // The base load runs first; this class's own values are copied only after it returns.
            base.InternalLoadData();

            // Expects CurrentPreset to be an ActionPreset; with any other type the as-cast yields
            // null and the reads below cannot proceed.
            ActionPreset preset = CurrentPreset as ActionPreset;

            ActionNameView = preset.ActionName;
            ExecutionIndexView = preset.ExecutionIndex;
            FailActionView = preset.FailAction;
            ShowSettingsDlgView = preset.ShowSettingsDlg;
            ExecuteView = preset.Execute;
            AllowRemovalView = preset.AllowRemoval;
        }

        /// <summary>
        /// Mirrors InternalLoadData in reverse, writing the six view values into the existing
        /// preset object rather than a new one.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            ActionPreset preset = CurrentPreset as ActionPreset;

            preset.ActionName = ActionNameView;
            preset.ExecutionIndex = ExecutionIndexView;
            preset.FailAction = FailActionView;
            preset.ShowSettingsDlg = ShowSettingsDlgView;
            preset.Execute = ExecuteView;
            preset.AllowRemoval = AllowRemovalView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            ActionPreset preset = new ActionPreset();
            // Calling Default before returning means callers get whatever values
            // ActionPreset.Default assigns, not only the class's field initializers.
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(ActionPreset);
        }
    }
}
