using System;

namespace Jaltavan.Core
{
    /// <summary>
    /// How a reported error is to be shown. <see cref="ErrorHandler"/> keeps Log reports in its event
    /// list without telling listeners, lists every Message report, and lists a NewMessage report only
    /// the first time (until the next validation clears the list); the validation list takes these
    /// as ValidationWindow reports and shows ShowBalloon reports in a balloon. The other names are
    /// the words the components use for these ways; styles may be combined.
    /// </summary>
    [Flags]
    public enum ErrorReportStyle : int
    {
        None = 0,

        Log = 1,
        Silent = Log,
        Hidden = Log,
        Debug = Log,
        DebugFY = Log,
        ToDebugFile = Log,
        Console = Log,
        Developer = Log,
        developer = Log,
        Software = Log,
        Api = Log,
        Verbose = Log,
        UserUnfriendly = Log,
        Comprehensive = Log,
        Minimal = Log,
        Low = Log,
        Text = Log,
        WriteToReport = Log,
        internalOnly = Log,

        Message = 2,
        Default = Message,
        Normal = Message,
        regular = Message,
        User = Message,
        UserFriendly = Message,
        Show = Message,
        ShowToUser = Message,
        MessageBox = Message,
        AsMessageBox = Message,
        ToMessageBox = Message,
        PopUpBox = Message,
        Popup = Message,
        ToDialog = Message,
        Modal = Message,
        ErrorBox = Message,
        ClassicAlert = Message,
        AllowCaption = Message,
        Warning = Message,
        Information = Message,
        AsError = Message,
        Throw = Message,
        Auto = Message,
        SIMPLE = Message,
        FirstInQueue = Message,
        OutOfBand = Message,
        dialog = Message,
        warning = Message,

        NewMessage = 4,
        OneTime = NewMessage,
        OnceUntilSuccess = NewMessage,
        AcceptOnceDiscardLater = NewMessage,
        OnceInAWhile = NewMessage,
        Solo = NewMessage,
        Timeout = NewMessage,

        ValidationWindow = NewMessage,
        Validation = ValidationWindow,
        StaticAnalysis = ValidationWindow,
        ActivateErrorTab = ValidationWindow,
        UseStackTrace = ValidationWindow,
        Report = ValidationWindow,

        ShowBalloon = 16,
        StatusBar = ShowBalloon,
        QuicklyFading = ShowBalloon,
        QuickMessage = ShowBalloon,
        AlertOnMinimized = ShowBalloon,
        Conspicuous = ShowBalloon,

        Both = Log | Message,
        Combined = Log | Message
    }
}
