/*
 * Calls an update callback on a fixed interval using an Rx interval stream until the returned
 * handle is disposed or the callback answers Stop. The ticks can be moved onto the caller's
 * synchronization context, and an extra first tick can be added so the first call happens at once.
 * An exception from the callback is reported to the application and does not stop later ticks. The
 * Action overload wraps its callback so that it always answers Continue.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

namespace WelneLio.Timer
{
    public enum ErrorHandlingMethod
    {
        /// <summary>
        /// Report the exception and go on updating
        /// </summary>
        Logging,
    }

    public enum IntervalUpdateOptions
    {
        Continue,
        Stop,
    }

    public static class IntervalUpdater
    {
        public static IDisposable Start(Action update, TimeSpan interval, ErrorHandlingMethod errorHandling, bool isUpdatingFirst)
        {
            return Start(() =>
            {
                update();
                return IntervalUpdateOptions.Continue;
            }, interval, errorHandling, isUpdatingFirst);
        }

        /// <summary>
        /// Calls update every interval on the caller's context, if it has one (first at once when isUpdatingFirst),
        /// until disposed or update answers Stop
        /// </summary>
        public static IDisposable Start(Func<IntervalUpdateOptions> update, TimeSpan interval, ErrorHandlingMethod errorHandling, bool isUpdatingFirst)
        {
            // This is created before subscribing so that the tick handler can check it and dispose
            // it. The Rx subscription is assigned to it only once Subscribe returns.
            var subscription = new SingleAssignmentDisposable();
            var ticks = Observable.Interval(interval);
            // The context is read on the thread that calls Start. Without one, update runs on
            // whatever thread the interval scheduler uses.
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                ticks = ticks.ObserveOn(context);
            }
            if (isUpdatingFirst)
            {
                // The tick value is ignored. StartWith emits during Subscribe, so this first
                // update runs inside Start, before the subscription is assigned. If it answers
                // Stop, the later assignment disposes the new subscription at once.
                ticks = ticks.StartWith(-1L);
            }

            subscription.Disposable = ticks.Subscribe(_ =>
            {
                // A tick already posted to the context can still arrive after disposal, and this
                // check drops it.
                if (subscription.IsDisposed)
                    return;
                try
                {
                    if (update() == IntervalUpdateOptions.Stop)
                        subscription.Dispose();
                }
                catch (Exception e)
                {
                    // The exception is reported and swallowed, so the next tick still calls
                    // update.
                    GeneratedCommon.ApplicationModel.Application.Current.ReportUnhandledException(e);
                }
            });
            return subscription;
        }
    }
}
