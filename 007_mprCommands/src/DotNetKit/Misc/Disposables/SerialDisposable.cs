/*
 * Holds at most one disposable: assigning Content disposes the previous value before storing the
 * new one, and Dispose assigns null.
 */
using System;

// ReSharper disable once CheckNamespace
namespace DotNetKit.Misc.Disposables
{
    internal sealed class SerialDisposable : IDisposable
    {
        private IDisposable _content;
        public IDisposable Content
        {
            get => _content;
            set
            {
                _content?.Dispose();
                _content = value;
            }
        }
        public void Dispose() => Content = null;
    }
}
