/*
 * Defines a logging contract with debug, info, warning and error methods that capture the calling
 * member name, plus named disposable scopes and a file path.
 */
using System;
using System.Runtime.CompilerServices;

namespace mideDor.Abstractions
{
    public interface ILogService
    {
        string FilePath { get; }

        void Debug(string message, [CallerMemberName] string memberName = null);

        void Info(string message, [CallerMemberName] string memberName = null);

        void Warn(string message, [CallerMemberName] string memberName = null);

        void Error(string message, Exception exception = null, [CallerMemberName] string memberName = null);

        IDisposable Scope(string name, [CallerMemberName] string memberName = null);
    }
}
