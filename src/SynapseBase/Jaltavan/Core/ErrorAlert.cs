namespace Jaltavan.Core
{
    /// <summary>
    /// Severity of a reported error. There are five levels, from Low (0) to Severe (4); the error
    /// list filters and picks its icons by this number and <see cref="ErrorManagement"/> gives each
    /// level a colour (green, blue, yellow, orange, red). The other names are the words the
    /// components use for the same five levels.
    /// </summary>
    public enum ErrorAlert : int
    {
        Low = 0,
        Wise = Low,
        Info = Low,
        Information = Low,
        Suggestion = Low,
        Trivial = Low,
        Silent = Low,
        Log = Low,
        Event = Low,
        DoNothing = Low,
        NONE = Low,

        Guarded = 1,
        Message = Guarded,
        Notice = Guarded,
        notice = Guarded,
        Minor = Guarded,

        Elevated = 2,
        Warning = Elevated,
        warning = Elevated,
        Yellow = Elevated,
        Alert = Elevated,
        PopUp = Elevated,
        MildError = Elevated,
        Significant = Elevated,
        SevereWarning = Elevated,
        alert = Elevated,
        ErrorLevel2 = Elevated,

        High = 3,
        Error = High,
        ERROR = High,
        ErrorLevel = High,
        Mayor = High,
        Serious = High,
        Failed = High,
        ExecutionFailure = High,
        DecomposedOperation = High,
        AsException = High,
        ReportToUser = High,
        error = High,

        Severe = 4,
        Critical = Severe,
        CRITICAL = Severe,
        CriticalError = Severe,
        Red = Severe,
        Grave = Severe,
        Grievous = Severe,
        Fatal = Severe,
        FatalError = Severe,
        Panic = Severe,
        STOP = Severe,
        severe = Severe,
        blocker = Severe
    }
}
