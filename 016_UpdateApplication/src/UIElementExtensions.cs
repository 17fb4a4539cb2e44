using System;
using System.Windows;
using System.Windows.Threading;

namespace UpdateApplication
{
    public static class UIElementExtensions
    {
        private static readonly Action EmptyDelegate = delegate { };

        /// <summary>
        /// Renders the element's pending changes now: the update check runs on the UI thread, so the
        /// "please wait" state set before it would otherwise never be drawn.
        /// </summary>
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
