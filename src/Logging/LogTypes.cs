namespace IXVEVO.Vision.Utils.Logging
{
    /// <summary>
    /// Severities: O lets errors and normal messages through, not the debug levels.
    /// </summary>
    public enum LogType
    {
        O = 1
    }

    /// <summary>
    /// Message identifiers, added to the logger's code base.
    /// </summary>
    public enum LogID
    {
        LOG_COMMENT = 0,
        LOG_ERROR = 1
    }
}
