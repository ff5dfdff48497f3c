/*
 * Runs a callback once after a delay using a one-shot timer. The timer stops and disposes itself
 * on a thread-pool thread, then invokes the callback.
 */
using System;
using System.Timers;

namespace FenlaTo.Helpers
{
    public static class DelayHelper
    {
        public static void SetTimeout(Action callback, int milliseconds)
        {
            var timer = new System.Timers.Timer(milliseconds);
            timer.Elapsed += (s, e) =>
            {
                timer.Stop();
                timer.Dispose();
                callback?.Invoke();
            };
            // AutoReset is set before Start, so Elapsed fires only once and the handler's cleanup
            // runs only once.
            timer.AutoReset = false;
            timer.Start();
        }

    }

}
