// A stand-in for the Windows Runtime: the app's one window, whose events the app, the example or
// a test raises in the host's place.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.UI.Core
{
    using Windows.Foundation;

    public sealed class CoreWindowEventArgs
    {
    }

    public sealed class VisibilityChangedEventArgs
    {
        public bool Visible { get; internal set; }
    }

    public sealed class CoreWindow
    {
        private static readonly CoreWindow window = new CoreWindow();

        public event TypedEventHandler<CoreWindow, CoreWindowEventArgs> Closed;
        public event TypedEventHandler<CoreWindow, VisibilityChangedEventArgs> VisibilityChanged;

        public static CoreWindow GetForCurrentThread()
        {
            return window;
        }

        public void Close()
        {
            this.Closed?.Invoke(this, new CoreWindowEventArgs());
        }

        public void SetVisibility(bool visible)
        {
            this.VisibilityChanged?.Invoke(this, new VisibilityChangedEventArgs { Visible = visible });
        }
    }
}
