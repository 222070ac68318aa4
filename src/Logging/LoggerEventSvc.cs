/*
 * Holds five events that log messages are raised through; each On method invokes its event with
 * this service as sender.
 */
using System;

namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// Raises log messages to whoever listens; each On method raises its event.
    /// </summary>
    public class LoggerEventSvc
    {
        public event EventHandler<LoggerEventArgs> Notify;
        /// <summary>
        /// LoggerEngine raises only Notify and Error; Result, Warning and PercentageUpdate fire
        /// only when a caller calls their On method.
        /// </summary>
        public event EventHandler<LoggerEventArgs> Result;
        public event EventHandler<LoggerEventArgs> Error;
        public event EventHandler<LoggerEventArgs> Warning;
        public event EventHandler<LoggerEventArgs> PercentageUpdate;

        public void OnNotify(LoggerEventArgs e)
        {
            // With no subscriber the event is null and the call does nothing.
            Notify?.Invoke(this, e);
        }

        public void OnResult(LoggerEventArgs e)
        {
            Result?.Invoke(this, e);
        }

        public void OnError(LoggerEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        public void OnWarning(LoggerEventArgs e)
        {
            Warning?.Invoke(this, e);
        }

        public void OnPercentageUpdate(LoggerEventArgs e)
        {
            PercentageUpdate?.Invoke(this, e);
        }
    }
}
