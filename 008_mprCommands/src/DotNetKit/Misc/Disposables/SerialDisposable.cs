/*
 * Holds at most one disposable at a time. Assigning Content disposes the previous value before
 * storing the new one, and Dispose assigns null, so the held value is released.
 */
using System;

namespace DotNetKit.Misc.Disposables
{
    internal sealed class SerialDisposable : IDisposable
    {
        private IDisposable _content;

        public IDisposable Content
        {
            get { return _content; }
            set
            {
                _content?.Dispose();
                _content = value;
            }
        }

        public void Dispose()
        {
            Content = null;
        }
    }
}
