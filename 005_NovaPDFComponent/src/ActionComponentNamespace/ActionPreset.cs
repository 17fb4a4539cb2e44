using System;
using System.Linq;
using WAFramework;

namespace NovaPDFComponent.ActionComponentNamespace
{
    // Execution at fail action values
    [Serializable]
    public enum FailActionType
    {
        /// <summary>
        /// Stop is value 0, so it is also what an unset field of this type holds.
        /// </summary>
        Stop,
        Continue
    }
}

namespace NovaPDFComponent.ActionComponentNamespace
{
    /// <summary>
    /// Settings for one action in the list. Default() turns Execute and AllowRemoval on, while the
    /// field initializers leave them off.
    /// </summary>
    [Serializable]
    public class ActionPreset : Preset
    {
        // name of the action file   
        private string _actionName;
        // execution index
        private int _executionIndex = 0;
        // failed action behavior
        private FailActionType _failAction = FailActionType.Stop;
        // flag telling whether settings dialog will be shown
        private bool _showSettingsDlg = false;
        // action executes flag
        private bool _execute;
        // flag telling whether user can remove action from list
        private bool _allowRemoval;


        /// <summary>
        /// constructor
        /// </summary>
        public ActionPreset()
            : base()
        {
            // Both constructors assign the same Component id to mark this preset type.
            Component = new Guid("{C3111DB9-272C-4FE1-A8A8-DAF487CD6AFC}");
        }

        /// <summary>
        /// build from another preset
        /// used for conversion between presets
        /// </summary>
        /// <param name="fromPreset"></param>
        public ActionPreset(Preset fromPreset)
            : base(fromPreset)
        {
            Component = new Guid("{C3111DB9-272C-4FE1-A8A8-DAF487CD6AFC}");
            // fromPreset must be an ActionPreset. Any other type makes this null, and the next
            // line throws.
            ActionPreset newPreset = fromPreset as ActionPreset;
            this.ActionName = newPreset.ActionName;
            this.ExecutionIndex = newPreset.ExecutionIndex;
            this.FailAction = newPreset.FailAction;
            this.ShowSettingsDlg = newPreset.ShowSettingsDlg;
            this.Execute = newPreset.Execute;
            this.AllowRemoval = newPreset.AllowRemoval;

        }

        /// <summary>
        /// matches and preset data to a default preset
        /// </summary>
        public override void Default()
        {
            // The default name is an empty string, not null.
            this.ActionName = "";
            this.ExecutionIndex = 0;
            this.FailAction = FailActionType.Stop;
            this.ShowSettingsDlg = false;
            this.Execute = true;
            this.AllowRemoval = true;
        }

        public string ActionName
        {
            get { return _actionName; }
            set { _actionName = value; }
        }

        /// <summary>
        /// No range check is made here; any int is stored.
        /// </summary>
        public int ExecutionIndex
        {
            get { return _executionIndex; }
            set { _executionIndex = value; }
        }

        public FailActionType FailAction
        {
            get { return _failAction; }
            set { _failAction = value; }
        }

        public bool ShowSettingsDlg
        {
            get { return _showSettingsDlg; }
            set { _showSettingsDlg = value; }
        }

        public bool Execute
        {
            get { return _execute; }
            set { _execute = value; }
        }

        public bool AllowRemoval
        {
            get { return _allowRemoval; }
            set { _allowRemoval = value; }
        }

    }
}
