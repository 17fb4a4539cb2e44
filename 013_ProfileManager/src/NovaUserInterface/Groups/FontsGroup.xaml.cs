using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using NovaPDFComponent.FontsComponentNamespace;
using WAFramework;
using System.Diagnostics.Contracts;

namespace ProfileManager.Groups
{
    /// <summary>
    /// Interaction logic for FontsGroup.xaml
    /// </summary>
    public partial class FontsGroup : NovaWork
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public FontsGroup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// sets the root component
        /// </summary>
        /// <param name="enableManagement"></param>
        public override void InitComponents(bool enableManagement) 
        {
            // Stays true while the root component is built and hooked, and is reset only at the
            // end.
            IsAppChanging = true;

            this.RootComponent = new FontsComponent();
            // The modify handlers are attached after InitView, so events raised during InitView
            // are not handled here.
            this.RootComponent.InitView();
            this.RootComponent.PreModifyEvent += PreModifyHandler;
            this.RootComponent.PostModifyEvent += PostModifyValue;

            //hides/shows preset management buttons (add/remove/restore/delete)
            FontsSelectionAtom.ManageButtonVisibility = (enableManagement == true) ? Visibility.Visible : Visibility.Collapsed;

            IsAppChanging = false;
        }

        /// <summary>
        /// sets event handlers
        /// </summary>
        /// <param name="select"></param>
        /// <param name="add"></param>
        /// <param name="remove"></param>
        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            // Handlers are added with +=, so calling this twice attaches each one twice.
            this.FontsSelectionAtom.PresetSelectionChanged += select;
            this.GroupHeader.AddButtonClick += add;
            this.GroupHeader.RemoveButtonClick += remove;
        }
    }
}
