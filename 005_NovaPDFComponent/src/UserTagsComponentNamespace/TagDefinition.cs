/*
 * Holds one user tag's name, enabled flag and default value as a bindable object. Each property
 * setter stores the value and then raises PropertyChanged with that property's name, so bound
 * views can refresh. The copy constructor puts the three values into a new instance, which lets a
 * preset be cloned without two presets sharing tag objects.
 */
using System;
using System.ComponentModel;

namespace NovaPDFComponent.UserTagsComponentNamespace
{
    [Serializable()]
    public class TagDefinition : INotifyPropertyChanged
    {

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with none, setting a property
        /// just stores the value.
        /// </summary>
        protected void NotifyPropertyChanged(String name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion


        private string _name;
        public string Name
        {
            get
            {

                return _name;
            }

            // The notification fires on every assignment, even when the new value equals the old
            // one.
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private bool _enabled;
        public bool Enabled
        {
            get
            {

                return _enabled;
            }

            set
            {
                _enabled = value;
                NotifyPropertyChanged("Enabled");
            }
        }

        private string _defaultValue;
        public string DefaultValue
        {
            get
            {

                return _defaultValue;
            }

            set
            {
                _defaultValue = value;
                NotifyPropertyChanged("DefaultValue");
            }
        }

        public TagDefinition()
        {
            this.Enabled = true;
            this.Name = string.Empty;
            this.DefaultValue = string.Empty;
        }

        public TagDefinition(TagDefinition definition)
        {
            this.Enabled = definition.Enabled;
            this.Name = definition.Name;
            this.DefaultValue = definition.DefaultValue;
        }
    }
}
