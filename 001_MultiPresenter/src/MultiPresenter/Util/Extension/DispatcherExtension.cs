/*
 * Adds Dispatcher helpers: an Action overload of BeginInvoke, and a one-shot delayed run built on
 * a DispatcherTimer that fires on that dispatcher's thread.
 */
using System;
using System.Windows.Threading;

namespace MultiPresenter.Util.Extension
{
    public static class DispatcherExtension
    {
        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action)
        {
            return dispatcher.BeginInvoke((Delegate)action);
        }

        /// <summary>
        /// Runs the action on the dispatcher after the given milliseconds.
        /// </summary>
        public static void DelayInvokeMillis(this Dispatcher dispatcher, int millis, Action action)
        {
            var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
            timer.Interval = TimeSpan.FromMilliseconds(millis);
            timer.Tick += (s, e) =>
            {
                // Stopping before the action runs makes the timer fire once; without it the action
                // would repeat every interval.
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
