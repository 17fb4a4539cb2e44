using System;
using System.Collections.ObjectModel;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// A breadcrumb node with optional child crumbs; SemanticName is matched without regard to case
    /// against path segments.
    /// </summary>
    public class NovaCrumb
    {

        public NovaCrumb()
        {
            this.Crumbs = new ObservableCollection<NovaCrumb>();
            IsClickable = true;
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string SemanticName { get; set; }
        public Guid Component { get; set; }
        public ObservableCollection<NovaCrumb> Crumbs { get; set; }
        public System.Windows.Controls.Image Image { get; set; }

        /// <summary>
        /// The display name is used as the text wherever a crumb is shown as a plain object.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        public bool IsClickable { get; set; }
        
    }

    /// <summary>
    /// Relates a parent preset to a child preset, with the parent's id stored apart from the preset
    /// itself.
    /// </summary>
    public class LinkData
    {
        public Guid ParentId { get; set; }
        /// <summary>
		/// Gets or sets the preset to use as the source of the link data.
		/// </summary>
		public Preset Parent { get; set; }
		/// <summary>
		/// Gets or sets the preset to use as the child of the link data.
		/// </summary>
		public Preset Child { get; set; }
    }
}
