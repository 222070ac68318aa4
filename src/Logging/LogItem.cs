/*
 * Carries one logged message, and the event arguments that hand it to LoggerEventSvc listeners.
 */
using System;

namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// One logged message.
    /// </summary>
    public class LogItem
    {
        /// <summary>
        /// LoggerEngine stores its code base plus the caller's id here.
        /// </summary>
        public int ID { get; set; }
        public int Level { get; set; }
        public string Text { get; set; }
        public int Value { get; set; }
    }

    public class LoggerEventArgs : EventArgs
    {
        public LoggerEventArgs(LogItem item)
        {
            Item = item;
        }

        public LogItem Item { get; }
    }
}
