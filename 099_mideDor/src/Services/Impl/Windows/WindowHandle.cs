using System;

namespace mideDor.Services.Impl.Windows
{
    /// <summary>
    /// Описывает указатель на окно.
    /// </summary>
    public readonly struct WindowHandle
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="WindowHandle"/>.
        /// </summary>
        /// <param name="rawPtr">
        /// Указатель дескриптора окна.
        /// </param>
        public WindowHandle(IntPtr rawPtr)
        {
            // The pointer is stored as given; it is not checked against any live window.
            RawPtr = rawPtr;
        }

        /// <summary>
        /// Получает неуправляемый указатель окна.
        /// </summary>
        public IntPtr RawPtr { get; }

        /// <summary>
        /// Получает значение, указывающее, является ли этот дескриптор действительным.
        /// </summary>
        public bool IsValid => RawPtr != IntPtr.Zero;

        /// <summary>
        /// Получает недопустимый дескриптор окна.
        /// </summary>
        public static WindowHandle Invalid { get; } = new WindowHandle(IntPtr.Zero);
    }
}
