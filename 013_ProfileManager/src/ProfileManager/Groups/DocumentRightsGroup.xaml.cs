/*
 * Code-behind for the document rights group. InitComponents creates a DocumentRightsComponent as
 * the root, sets up its view, hooks its modify events and shows or hides the selection atom's
 * manage button, with IsAppChanging set around all of it. SetEventHandlers then lets the caller
 * attach its own preset-selection, add and remove handlers.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFComponent;
using NovaPDFComponent.DocumentRightsComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>
    /// Interaction logic for DocumentRightsGroup.xaml
    /// </summary>
    public partial class DocumentRightsGroup : NovaWork
    {

        public DocumentRightsGroup()
        {
            InitializeComponent();
        }

        #region Public

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            
            RootComponent = new DocumentRightsComponent();

            RootComponent.InitView();
            // These handlers are subscribed after InitView, so events raised during view setup do
            // not reach them.
            RootComponent.PreModifyEvent += this.PreModifyHandler;
            RootComponent.PostModifyEvent += new WAFramework.Component.PostModifyEventHandler(this.PostModifyValue);
            // Enable/Disable button for Admin
            DocumentRightsSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;

            IsAppChanging = false;
        }

        /// <summary>
        /// The select handler goes to the selection atom, while add and remove go to the header
        /// buttons.
        /// </summary>
        public override void SetEventHandlers(RoutedEventHandler select,
                                              RoutedEventHandler add,
                                              RoutedEventHandler remove)
        {

            this.DocumentRightsSelectionAtom.PresetSelectionChanged += select;

            this.GroupHeader.AddButtonClick += add;

            this.GroupHeader.RemoveButtonClick += remove;
        }

        #endregion
    }
}
