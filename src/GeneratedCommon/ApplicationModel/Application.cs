/*
 * Sends any exception passed to the single shared instance to Unity's exception log.
 */
using System;

namespace GeneratedCommon.ApplicationModel
{
    public class Application
    {
        public static Application Current { get; } = new Application();

        public void ReportUnhandledException(Exception exception)
        {
            UnityEngine.Debug.LogException(exception);
        }
    }
}
