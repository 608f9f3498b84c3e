/*
 * Writes error messages to a log4net logger named after the type argument T. Each closed generic
 * type creates its logger once in the static constructor, and both Error overloads go through
 * LogError.
 */
using Insight.ArcReachHeaterData.UI.ViewModels.TemperatureData;
using log4net;
using System;

namespace Insight.ArcReachHeaterData.UI.Logging
{
    public class ApplicationLogger<T>
    {
        private static readonly ILog _log;

        static ApplicationLogger()
        {
            _log = LogManager.GetLogger(typeof(T));
        }

        public static void Error(string msg)
        {            
            LogError(msg, null);
        }

        public static void Error(string msg, Exception exception)
        {
            LogError(msg, exception);
        }

        private static void LogError(string msg, Exception exception)
        {
            // A null exception selects the message-only overload instead of passing null on.
            if(exception != null)
            {
                _log.Error(msg, exception);
            }
            else
            {
                _log.Error(msg);
            }
        }
    }
}
