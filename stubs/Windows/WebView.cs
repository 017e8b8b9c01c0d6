// A stand-in for the Windows Runtime's WebView, a renderer that is not rebuilt: it runs no page,
// and each navigation notifies the browser's user agent, which is what the pages sent to it post.
using System.Runtime.InteropServices;

namespace Windows.UI.Xaml.Controls
{
    public sealed class NotifyEventArgs
    {
        public string Value { get; internal set; }
    }

    public delegate void NotifyEventHandler(object sender, NotifyEventArgs e);

    public sealed class WebView
    {
        public event NotifyEventHandler ScriptNotify;

        public void NavigateToString(string html)
        {
            string userAgent = "Mozilla/5.0 (" + RuntimeInformation.OSDescription + ") WebView/3.0";
            this.ScriptNotify?.Invoke(this, new NotifyEventArgs { Value = userAgent });
        }
    }
}
