using System;
using System.ComponentModel;

namespace ProfileManager
{
    /// <summary>
    /// A profile or preset found in the file being imported, as the import window lists it; the user
    /// ticks ToBeImported and picks public or private.
    /// </summary>
    public class ImportProfile : INotifyPropertyChanged
    {
        private bool toBeImported;
        private bool isPublic;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ToBeImported
        {
            get { return toBeImported; }
            set { toBeImported = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToBeImported")); }
        }

        public bool IsPublic
        {
            get { return isPublic; }
            set { isPublic = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPublic")); }
        }

        public string ProfileName { get; set; }
        public bool IsProfile { get; set; }

        /// <summary>The preset's id, owner, owner's account, stored XML and save time in the file (.nvd).</summary>
        public Guid ID { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string Data { get; set; }
        public bool IsVendor { get; set; }
        public DateTime LastSave { get; set; }

        /// <summary>How it compares with the preset of the same id already stored.</summary>
        public Status Status { get; set; }
    }
}
