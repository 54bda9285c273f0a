/*
 * Debug-only logging entry points. Each method carries Conditional("DEBUG"), so calls to it and
 * the evaluation of its arguments drop out of callers built without that symbol, and every body is
 * empty.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ModPlusAPI.Enums;

namespace dorsaNix.Services
{
    /// <summary>
    /// Session logger for debug
    /// </summary>
    internal static class SessionLogger
    {
        public static string LogFilePath => null;
        [Conditional("DEBUG")]
        public static void StartSession()
        {
        }
        [Conditional("DEBUG")]
        public static void Log(string message, ResultItemType type = ResultItemType.None, [CallerMemberName] string memberName = null) { }
        [Conditional("DEBUG")]
        public static void Info(string message, [CallerMemberName] string memberName = null) { }
        [Conditional("DEBUG")]
        public static void Success(string message, [CallerMemberName] string memberName = null) { }
        [Conditional("DEBUG")]
        public static void Warning(string message, [CallerMemberName] string memberName = null) { }
        [Conditional("DEBUG")]
        public static void Error(Exception exception, [CallerMemberName] string memberName = null) { }
    }
}
