using System.Windows.Threading;

namespace VPN.common
{
    public static class DispatcherHelper
    {
        // Runs the messages waiting on this thread's dispatcher, so a wait keeps the window alive.
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f =>
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
