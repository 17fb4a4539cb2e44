/*
 * Holds one action entry: its name and its action component, preset and component references. Only
 * UpdateInfo raises PropertyChanged when set, so bound views see changes to that flag but not to
 * the other properties.
 */
using System.ComponentModel;
using NovaPDFComponent.ActionComponentNamespace;
using WAFramework;

namespace ProfileManager.Pages
{
    public class ActionItemTemplate : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public ActionComponent ActionComponent { get; set; }
        public Preset ActualPreset { get; set; }
        public WAFramework.Component ActualComponent { get; set; }
        private bool _updateInfo = false;
        public bool UpdateInfo 
        { 
            get 
            { 
                return _updateInfo; 
            } 
            set 
            { 
                _updateInfo = value;
                NotifyPropertyChanged("UpdateInfo");
            } 
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string property)
        {
            // The null check skips raising the event when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

    }

}
