/*
 * Cancellation token source that sets IsDisposed after disposal so callers can check before using
 * it.
 */
namespace Cyritia.Main.Mobile.Driver
{
    internal class CustomCancellationTokenSource : System.Threading.CancellationTokenSource
    {
        public bool IsDisposed { get; private set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            IsDisposed = true;
        }
    }
}
