namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// A log that writes each message whose level its severity lets through, and raises it through
    /// EventSender. Levels: Error 0, Normal 1, Dbg2 2, Dbg3 3; a severity of -1 lets none through.
    /// </summary>
    public interface ILogger
    {
        LoggerEventSvc EventSender { get; }

        void SetLogSeverity(int severity);
        LogType SystemSeverityLevel();
        void SetLogFileName(string fileName);
        string GetLogFileName();

        void Error(int id, string text, int value);
        void Normal(int id, string text, int value);
        void Dbg2(int id, string text, int value);
        void Dbg3(int id, string text, int value);
    }
}
