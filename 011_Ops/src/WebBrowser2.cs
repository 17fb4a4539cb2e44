/*
 * Extends the WinForms WebBrowser so that it raises a NavigateError event taken from the ActiveX
 * control's DWebBrowserEvents2 dispatch interface. CreateSink connects an EventSink to the
 * control's connection point and keeps the cookie, and DetachSink disconnects it before the base
 * teardown. The sink turns each call into WebBrowserNavigateErrorEventArgs and raises the
 * browser's event.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ops
{
    /// <summary>The WinForms browser with the NavigateError event of the browser control's DWebBrowserEvents2.</summary>
    public class WebBrowser2 : WebBrowser
    {
        /// <summary>
        /// Null while no sink is connected; it is set in CreateSink and cleared in DetachSink.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        public event WebBrowserNavigateErrorEventHandler NavigateError;

        protected override void CreateSink()
        {
            base.CreateSink();
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            // The null check lets DetachSink run without a prior connection, and clearing the
            // field makes a second call skip Disconnect.
            if (cookie != null)
            {
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }

        /// <summary>
        /// StandardOleMarshalObject makes COM marshal the sink with the standard OLE marshaler, not
        /// the free-threaded one.
        /// </summary>
        private class EventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly WebBrowser2 browser;

            public EventSink(WebBrowser2 browser)
            {
                this.browser = browser;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                // A url that is not a string arrives as null, and a statusCode that is not an int
                // arrives as 0; cancel is left as it was passed.
                browser.NavigateError?.Invoke(browser, new WebBrowserNavigateErrorEventArgs(url as string, statusCode is int ? (int)statusCode : 0));
            }
        }
    }

    /// <summary>
    /// Calls come through IDispatch and are matched by DispId, and 271 is the only one declared.
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DWebBrowserEvents2
    {
        [DispId(271)]
        void NavigateError([MarshalAs(UnmanagedType.IDispatch)] object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel);
    }

    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);

    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public WebBrowserNavigateErrorEventArgs(string url, int statusCode)
        {
            Url = url;
            StatusCode = statusCode;
        }

        public string Url { get; }
        public int StatusCode { get; }
    }
}
