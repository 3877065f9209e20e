using System;
using System.Threading.Tasks;

namespace GeneratedCommon.Tasks
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs action with the result once the task ran to completion
        /// </summary>
        public static Task OnSuccess<T>(this Task<T> task, Action<T> action)
        {
            return task.ContinueWith(t => action(t.Result),
                                     TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Nobody awaits the task: its fault is reported
        /// </summary>
        public static void FireAndForget(this Task task)
        {
            task.ContinueWith(t => ApplicationModel.Application.Current.ReportUnhandledException(t.Exception),
                              TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
