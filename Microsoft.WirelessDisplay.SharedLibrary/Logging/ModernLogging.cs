/*
 * Routes diagnostic text to an EventSource at five severity levels, Verbose through Critical, and
 * can attach file listeners to it. Public static wrappers such as Debug or Error join their
 * arguments into one string and pass it to a private event method, which writes the event under
 * the id that matches its Event attribute. The static EnableLog flag gates every step, and it must
 * be set before InitLogging for any listener to be registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Text;

namespace Microsoft.WirelessDisplay.SharedLibrary.Logging
{
    public sealed class ModernLogging : EventSource
    {
        /// <summary>
        /// The single shared event source that all static wrappers write to and that the listeners
        /// subscribe to.
        /// </summary>
        public static ModernLogging Log = new ModernLogging();

        /// <summary>
        /// Off by default; while false, both the wrappers and the event methods return without
        /// formatting or writing anything.
        /// </summary>
        public static bool EnableLog = false;

        [Event(1, Level = EventLevel.Verbose)]
        private void DebugLog(string message)
        {
            if (ModernLogging.EnableLog)
            {
                // The id passed to WriteEvent must match the Event attribute id, and the same
                // pairing holds for ids 2 to 5 below.
                WriteEvent(1, message);
            }
        }

        [Event(2, Level = EventLevel.Informational)]
        private void InfoLog(string message)
        {
            if (ModernLogging.EnableLog)
            {
                WriteEvent(2, message);
            }
        }

        [Event(3, Level = EventLevel.Warning)]
        private void WarnLog(string message)
        {
            if (ModernLogging.EnableLog)
            {
                WriteEvent(3, message);
            }
        }

        [Event(4, Level = EventLevel.Error)]
        private void ErrorLog(string message)
        {
            if (ModernLogging.EnableLog)
            {
                WriteEvent(4, message);
            }
        }


        [Event(5, Level = EventLevel.Critical)]
        private void CriticalLog(string message)
        {
            if (ModernLogging.EnableLog)
            {
                WriteEvent(5, message);
            }
        }

        public static void Debug(params object[] message)
        {
            // The flag is checked here as well, so the message is not built when logging is off.
            if (ModernLogging.EnableLog)
            {
                Log.DebugLog(GetMessage(message));
            }
        }

        public static void Info(params object[] message)
        {
            if (ModernLogging.EnableLog)
            {
                Log.InfoLog(GetMessage(message));
            }
        }

        public static void Warn(params object[] message)
        {
            if (ModernLogging.EnableLog)
            {
                Log.WarnLog(GetMessage(message));
            }
        }

        public static void Error(params object[] message)
        {
            if (ModernLogging.EnableLog)
            {
                Log.ErrorLog(GetMessage(message));
            }
        }

        public static void Critical(params object[] message)
        {
            if (ModernLogging.EnableLog)
            {
                Log.CriticalLog(GetMessage(message));
            }
        }


        // register the trace event listener
        private static Dictionary<string, EventListener> eventListeners = new Dictionary<string, EventListener>();

        /// <summary>
        /// Registers two listeners once. The verbose one receives all five levels, and the
        /// informational one receives Informational, Warning, Error and Critical but not Debug.
        /// Only verboseName is checked for an earlier registration, so a second call with the same
        /// verbose name does nothing.
        /// </summary>
        public static void InitLogging(string verboseName, string informationName)
        {
            if (ModernLogging.EnableLog && !eventListeners.ContainsKey(verboseName))
            {
                var verboselistener = new StorageFileEventListener(verboseName);
                var informationlistener = new StorageFileEventListener(informationName);

                eventListeners[verboseName] = verboselistener;
                eventListeners[informationName] = informationlistener;

                verboselistener.EnableEvents(ModernLogging.Log, EventLevel.Verbose);
                informationlistener.EnableEvents(ModernLogging.Log, EventLevel.Informational);
            }
        }

        /// <summary>
        /// Writes each item followed by a space and skips nulls. Strings and other objects go in by
        /// ToString, exceptions as their message plus "stack:" and the trace, and string sequences
        /// item by item. For example, Debug("Send", 3, null) yields "Send 3 ", and a null array
        /// gives an empty string.
        /// </summary>
        private static string GetMessage(object[] msg)
        {
            if (msg == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (var item in msg)
            {
                if (item != null)
                {
                    if (item is string)
                    {
                        sb.Append(item.ToString() + " ");
                    }
                    else if (item is Exception)
                    {
                        Exception exception = item as Exception;
                        if (exception.Message != null)
                        {
                            sb.Append(exception.Message + " ");
                        }
                        if (exception.StackTrace != null)
                        {
                            sb.Append("stack:" + exception.StackTrace + " ");
                        }
                    }
                    else if (item is IEnumerable<string>)
                    {
                        IEnumerable<string> strings = item as IEnumerable<string>;
                        if (strings != null)
                        {
                            foreach (var single in strings)
                            {
                                if (single != null)
                                {
                                    sb.Append(single + " ");
                                }
                            }
                        }
                    }
                    else
                    {
                        sb.Append(item.ToString() + " ");
                    }
                }
            }

            return sb.ToString();
        }
    }
}
