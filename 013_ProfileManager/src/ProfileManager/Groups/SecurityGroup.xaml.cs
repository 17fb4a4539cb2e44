using System.Windows;
using NovaPDFComponent.SecurityComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The security settings (SecurityComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class SecurityGroup : NovaWork
    {
        public SecurityGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            // The area is behind the pdfSecurity licence key; the page offers all four levels: the
            // preset's default is AES256 and imported profiles carry the 128-bit RC4 level.
            RootComponent = new SecurityComponent() { HasAESFeature = true, Has40And128BitFeature = true };
            RootComponent.InitView();
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            SecuritySelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            SecuritySelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
