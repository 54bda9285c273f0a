/*
 * Wraps the Windows print spooler API. Each method that needs a printer handle opens it with the
 * access it requires, makes one or two native calls and closes the handle in a finally block, even
 * when a call throws. Queries that return variable-sized data use two calls: the first asks the
 * spooler for the byte count, then unmanaged memory of that size is allocated and filled, the
 * records are copied into managed structures and the memory is freed. Native failures become
 * Win32Exception with the last error code. The private structs mirror the spooler's record layouts
 * field by field, so their field order must not change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace mideDor.Services.Impl.Common
{
    /// <summary>
    /// Функции диспетчера печати Windows (winspool): принтер по умолчанию, формы (форматы бумаги) принтера,
    /// сведения о драйвере
    /// </summary>
    public class WinApiManager
    {
        private const int FormUser = 0;
        private const int FormBuiltin = 1;
        private const int FormPrinter = 2;
        private const int PrinterAccessUse = 0x00000008;
        private const int PrinterAccessAdminister = 0x00000004;
        private const int ErrorFileExists = 80;

        /// <summary>
        /// Имя принтера по умолчанию или пустая строка, если его нет
        /// </summary>
        public string GetDefaultPrinter()
        {
            // The first call has no buffer and only asks for the required length in characters,
            // including the terminating null; a size still 0 afterwards is treated as having no
            // default printer.
            var size = 0;
            GetDefaultPrinterW(null, ref size);
            if (size == 0)
                return string.Empty;
            // The buffer gets exactly the reported capacity; if the second call fails, an empty
            // string is returned rather than an exception.
            var buffer = new StringBuilder(size);
            return GetDefaultPrinterW(buffer, ref size) ? buffer.ToString() : string.Empty;
        }

        /// <summary>
        /// Делает принтер принтером по умолчанию
        /// </summary>
        public void SetPrinterAsDefault(string printerName)
        {
            // Unlike reading the default printer, a failure here throws, carrying the spooler's
            // last error code.
            if (!SetDefaultPrinterW(printerName))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Добавляет принтеру пользовательскую форму; размеры в тысячных долях миллиметра. Уже существующая
        /// форма с тем же именем не считается ошибкой
        /// </summary>
        public void AddFormat(string printerName, string formName, int height, int width)
        {
            // Adding a form needs administer access on top of use access; the handle is closed in
            // finally whether AddForm succeeds or throws.
            var handle = OpenPrinter(printerName, PrinterAccessAdminister | PrinterAccessUse);
            try
            {
                // Height comes before width in the parameter list. Example: a 297 by 420 mm sheet
                // is passed as width 297000 and height 420000. The printable area runs from the
                // origin to the far corner, so the form has no margins.
                var form = new FormInfo1
                {
                    Flags = FormUser,
                    Name = formName,
                    Size = new SizeL { Width = width, Height = height },
                    ImageableArea = new RectL { Right = width, Bottom = height }
                };
                // Level 1 tells the spooler the record is a FormInfo1. A name that already exists
                // reports ErrorFileExists, which is ignored, so repeating the call with the same
                // name does not throw and the existing form is left as it was; any other error
                // throws.
                if (!AddForm(handle, 1, ref form))
                {
                    var error = Marshal.GetLastWin32Error();
                    if (error != ErrorFileExists)
                        throw new Win32Exception(error);
                }
            }
            finally
            {
                ClosePrinter(handle);
            }
        }

        /// <summary>
        /// Драйвер и порт принтера
        /// </summary>
        public static PrinterDriverInfo GetPrinterDriverInfo(string printerName)
        {
            // Reads the level-2 printer record and keeps only the driver and port names.
            var info = GetPrinterInfo2(printerName);
            return new PrinterDriverInfo(info.DriverName, info.PortName);
        }

        /// <summary>
        /// Описание принтера для журнала: драйвер, порт, расположение и комментарий
        /// </summary>
        public static string GetPrinterDescription(string printerName)
        {
            var info = GetPrinterInfo2(printerName);
            // A null field in the record appears as empty text between the quotes, because string
            // interpolation renders null as empty.
            return $"\"{info.PrinterName}\", драйвер: \"{info.DriverName}\", порт: \"{info.PortName}\", " +
                   $"расположение: \"{info.Location}\", комментарий: \"{info.Comment}\"";
        }

        /// <summary>
        /// Все формы, которые Windows отдает для принтера (встроенные, пользовательские и формы драйвера)
        /// </summary>
        public static List<WindowsForm> EnumerateForms(string printerName)
        {
            var handle = OpenPrinter(printerName, PrinterAccessUse);
            try
            {
                // Sizing call: with a null buffer and zero size it reports the bytes needed in
                // needed; its return value is not checked.
                EnumForms(handle, 1, IntPtr.Zero, 0, out var needed, out _);
                var result = new List<WindowsForm>();
                // A printer with no forms yields an empty list without allocating.
                if (needed == 0)
                    return result;
                // The spooler places the FormInfo1 array and the name strings it points to in one
                // block, so the size comes from needed, not from count times record size.
                var buffer = Marshal.AllocHGlobal(needed);
                try
                {
                    // If the filling call fails, it throws; the inner finally still frees the
                    // buffer and the outer one closes the handle.
                    if (!EnumForms(handle, 1, buffer, needed, out _, out var returned))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    // Records lie back to back, so record i starts at buffer plus i times
                    // itemSize; marshaling copies each Name into a managed string before the
                    // buffer is freed.
                    var itemSize = Marshal.SizeOf<FormInfo1>();
                    for (var i = 0; i < returned; i++)
                    {
                        var form = Marshal.PtrToStructure<FormInfo1>(buffer + (i * itemSize));
                        // Sizes arrive in thousandths of a millimetre and are divided by 1000, so
                        // 210000 becomes 210.0 mm; Flags is passed through so WindowsForm.Kind can
                        // name the form type.
                        result.Add(new WindowsForm(form.Name, form.Size.Width / 1000.0, form.Size.Height / 1000.0, form.Flags));
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }

                return result;
            }
            finally
            {
                ClosePrinter(handle);
            }
        }

        private static PrinterInfo2 GetPrinterInfo2(string printerName)
        {
            var handle = OpenPrinter(printerName, PrinterAccessUse);
            try
            {
                // Sizing call for the level-2 record; needed stays 0 only when the call fails, and
                // that error code is then thrown.
                GetPrinter(handle, 2, IntPtr.Zero, 0, out var needed);
                if (needed == 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                var buffer = Marshal.AllocHGlobal(needed);
                try
                {
                    if (!GetPrinter(handle, 2, buffer, needed, out _))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    // String fields are copied into managed strings here, so the names in the
                    // returned struct stay valid after the buffer is freed in finally.
                    return Marshal.PtrToStructure<PrinterInfo2>(buffer);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                ClosePrinter(handle);
            }
        }

        /// <summary>
        /// Shared by all handle-based methods. A failed open throws before any handle exists, so
        /// callers only ever close handles this method returned.
        /// </summary>
        private static IntPtr OpenPrinter(string printerName, int access)
        {
            // DataType and DevMode stay zero; only the requested access rights are passed to the
            // spooler.
            var defaults = new PrinterDefaults { DesiredAccess = access };
            if (!OpenPrinterW(printerName, out var handle, ref defaults))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return handle;
        }

        /// <summary>
        /// Сведения о драйвере принтера
        /// </summary>
        public class PrinterDriverInfo
        {
            /// <inheritdoc />
            public PrinterDriverInfo(string driverName, string portName)
            {
                DriverName = driverName;
                PortName = portName;
            }

            /// <summary>Имя драйвера</summary>
            public string DriverName { get; }

            /// <summary>Порт</summary>
            public string PortName { get; }
        }

        /// <summary>
        /// Форма (формат бумаги) Windows
        /// </summary>
        public class WindowsForm
        {
            /// <inheritdoc />
            public WindowsForm(string name, double widthMm, double heightMm, int flags)
            {
                Name = name;
                WidthMm = widthMm;
                HeightMm = heightMm;
                Flags = flags;
            }

            /// <summary>Имя формы</summary>
            public string Name { get; }

            /// <summary>Ширина, мм</summary>
            public double WidthMm { get; }

            /// <summary>Высота, мм</summary>
            public double HeightMm { get; }

            /// <summary>Тип формы Windows: 0 - пользовательская, 1 - встроенная, 2 - от драйвера</summary>
            public int Flags { get; }

            /// <summary>Тип формы словами</summary>
            public string Kind => Flags switch
            {
                FormUser => "пользовательская",
                FormBuiltin => "встроенная",
                FormPrinter => "от драйвера",
                _ => Flags.ToString()
            };
        }

        /// <summary>
        /// SizeL and RectL mirror the spooler's size and rectangle records as consecutive 32-bit
        /// integers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SizeL
        {
            public int Width;
            public int Height;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RectL
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Mirrors the level-1 form record: flags, a Unicode name pointer marshaled as a string,
        /// the sheet size and the printable area, in that order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct FormInfo1
        {
            public int Flags;
            public string Name;
            public SizeL Size;
            public RectL ImageableArea;
        }

        /// <summary>
        /// Passed to OpenPrinterW; only DesiredAccess is set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PrinterDefaults
        {
            public IntPtr DataType;
            public IntPtr DevMode;
            public int DesiredAccess;
        }

        /// <summary>
        /// Follows the level-2 printer record field by field; each string is read from a Unicode
        /// pointer, and moving or dropping a field would shift every field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PrinterInfo2
        {
            public string ServerName;
            public string PrinterName;
            public string ShareName;
            public string PortName;
            public string DriverName;
            public string Comment;
            public string Location;
            public IntPtr DevMode;
            public string SepFile;
            public string PrintProcessor;
            public string DataType;
            public string Parameters;
            public IntPtr SecurityDescriptor;
            public int Attributes;
            public int Priority;
            public int DefaultPriority;
            public int StartTime;
            public int UntilTime;
            public int Status;
            public int Jobs;
            public int AveragePpm;
        }

        /// <summary>
        /// The size argument counts characters, not bytes, because the Unicode variant is used.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDefaultPrinterW(StringBuilder buffer, ref int size);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDefaultPrinterW(string printerName);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinterW(string printerName, out IntPtr printer, ref PrinterDefaults defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr printer);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool AddForm(IntPtr printer, int level, ref FormInfo1 form);

        /// <summary>
        /// EnumForms and GetPrinter take an unmanaged buffer with its size and report the bytes
        /// needed, which is what the two-call pattern above relies on.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool EnumForms(IntPtr printer, int level, IntPtr forms, int size, out int needed, out int returned);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetPrinter(IntPtr printer, int level, IntPtr buffer, int size, out int needed);
    }
}
