// Stand-in for UnityEngine's Debug: console logging.
using System;

namespace UnityEngine;

public enum LogType
{
    Error = 0,
    Assert = 1,
    Warning = 2,
    Exception = 4
}

public static class Debug
{
    public static void LogWarning(object message) => Write(LogType.Warning, message, null);
    public static void LogError(object message) => Write(LogType.Error, message, null);

    /// <summary>
    /// The context argument is ignored here, whereas Unity uses it to link the logged message to
    /// that object.
    /// </summary>
    public static void LogException(Exception exception, Object context)
        => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

    private static void Write(LogType type, object message, string stackTrace)
    {
        string text = message?.ToString() ?? "Null";
        string prefix = type switch
        {
            LogType.Warning => "[Warning] ",
            LogType.Error => "[Error] ",
            LogType.Assert => "[Assert] ",
            LogType.Exception => "[Exception] ",
            _ => ""
        };
        Console.WriteLine(prefix + text + (string.IsNullOrEmpty(stackTrace) ? "" : Environment.NewLine + stackTrace));
    }
}
