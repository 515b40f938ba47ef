/*
 * Wraps a single NLog logger in static methods, one per NLog level, each taking either a plain
 * message or an exception with an optional label. Two process-wide flags gate every call:
 * EnabledLog must be true for anything to be written, and IsLogDebug must also be true for the
 * Debug-level calls. Both flags start false, so nothing is logged until a caller sets EnabledLog.
 */
using System;
using NLog;
namespace Logging
{
    public static class Logger
    {
        /// <summary>
        /// Only suppresses Debug-level output (Debug and AddMessage(string)); Trace calls are
        /// written whenever EnabledLog alone is true.
        /// </summary>
        public static bool IsLogDebug { get; set; }
        public static bool EnabledLog { get; set; }
        /// <summary>
        /// Created once when the type initializes; GetCurrentClassLogger names it after this class,
        /// so NLog rules match Logging.Logger rather than the calling type.
        /// </summary>
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();
        
        private const string defaultMessage ="Exception:";
        /// <summary>
        /// Same gating and output as Debug(string).
        /// </summary>
        public static void AddMessage(string message)
        { 
          if(EnabledLog == true) 
          {
            if(IsLogDebug == true)
            {
              Log.Debug(message);
            }
          }
        }
        
        /// <summary>
        /// Logs at Error level rather than Debug, with the fixed label, and ignores IsLogDebug.
        /// </summary>
        public static void AddMessage(Exception ex)
        {
          if(EnabledLog == true)
          {
            Log.Error(defaultMessage,ex);
          }
        }


        public static void Trace(string message)
        {
          if(EnabledLog == true) 
          {
              Log.Trace(message);
          }
        }

        public static void Debug(string message)
        {
          if(EnabledLog == true) 
          {
            if(IsLogDebug == true)
            {
              Log.Debug(message);
            }
          }
        }
        public static void Info(string message)
        {
          if(EnabledLog == true) 
          {
            Log.Info(message);
          }
        }
        public static void Warn(string message)
        {
          if(EnabledLog == true) 
          {
            Log.Warn(message);
          }
        }
        public static void Error(string message)
        {
          if(EnabledLog == true) 
          {
            Log.Error(message);
          }
        }
        public static void Fatal(string message)
        {
          if(EnabledLog == true) 
          {
            Log.Fatal(message);
          }
        }
      
        /// <summary>
        /// The exception overloads pass the label and exception to NLog; the label defaults to the
        /// same text as defaultMessage.
        /// </summary>
        public static void Trace(Exception ex, string message = "Exception:")
        {
            if(EnabledLog == true)
            {
              Log.Trace(message,ex);
            }
        }
        public static void Debug(Exception ex, string message = "Exception:")
        {
          if(EnabledLog == true) 
          {
            if(IsLogDebug == true)
            {
              Log.Debug(message,ex);
            }
          }
        }

        

        public static void Info(Exception ex, string message = "Exception:")
        {
            if(EnabledLog == true)
            {
              Log.Info(message,ex);
            }
        }


        public static void Warn(Exception ex, string message = "Exception:")
        {
            if(EnabledLog == true)
            {
              Log.Warn(message,ex);
            }
        }
        

        public static void Error(Exception ex, string message = "Exception:")
        {
            if(EnabledLog == true)
            {
              Log.Error(message,ex);
            }
        }
      
      
      
        public static void Fatal(Exception ex, string message = "Exception:")
        {
            if(EnabledLog == true)
            {
              Log.Fatal(message,ex);
            }
        }
    }
}
