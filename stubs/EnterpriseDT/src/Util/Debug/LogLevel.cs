// Stand-in for EnterpriseDT.Util.Debug.LogLevel (edtFTPnet/PRO), written from BelsaNex's callers.

namespace EnterpriseDT.Util.Debug
{
    /// <summary>
    /// Severity of a log line, most severe first. A view set to a level shows the lines of that
    /// level and of every more severe one (a lower value); Off shows nothing, All everything.
    /// </summary>
    public enum LogLevel
    {
        Off = 0,
        Fatal = 1,
        Error = 2,
        Warning = 3,
        Info = 4,
        Debug = 5,
        All = 6,
    }
}
