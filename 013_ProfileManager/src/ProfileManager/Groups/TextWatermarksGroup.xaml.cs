/*
 * Hosts a TextWatermarksComponent. InitComponents creates it, builds its view and relays its pre-
 * and post-modify events to the base handlers, with IsAppChanging raised until the wiring is done.
 * SetEventHandlers hooks the caller's add and remove handlers to the header's buttons.
 */
using System.Windows;
using NovaPDFComponent.TextWatermarksComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The text watermarks settings (TextWatermarksComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class TextWatermarksGroup : NovaWork
    {
        public TextWatermarksGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new TextWatermarksComponent();
            RootComponent.InitView();
            // Subscribed after InitView, so nothing raised while the view is built is relayed.
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
