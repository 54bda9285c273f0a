/*
 * Supplies a fallback encoding provider. Register tries to get windows-1252 from the runtime, and
 * only if that attempt throws does it add this provider. Once added, requests for the windows-125x
 * code pages or their names resolve to Latin1 instead of failing. For anything else the provider
 * answers null, so the runtime keeps looking elsewhere.
 */
namespace mideDor.Services.Impl.Common
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Commands;

    /// <summary>
    /// Провайдер кодировок, при запросе windows-1250...windows-1258 отдает ISO-8859-1 (Latin1).
    /// Регистрируется только если кодировка windows-1252 не поддерживается рантаймом.
    /// </summary>
    public class LegacyEncodingProvider : EncodingProvider
    {
        private const int Latin1CodePage = 28591;

        /// <summary>
        /// Numbers and names are kept in two sets because EncodingProvider has separate overloads
        /// for each lookup. Names compare case-insensitively, so "Windows-1252" and "CP1252" also
        /// match.
        /// </summary>
        private static readonly HashSet<int> SubstitutedCodePages =
            new HashSet<int>(new[] { 1250, 1251, 1252, 1253, 1254, 1255, 1256, 1257, 1258 });

        private static readonly HashSet<string> SubstitutedNames =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "windows-1250", "windows-1251", "windows-1252", "windows-1253", "windows-1254",
                "windows-1255", "windows-1256", "windows-1257", "windows-1258",
                "cp1250", "cp1251", "cp1252", "cp1253", "cp1254",
                "cp1255", "cp1256", "cp1257", "cp1258"
            };

        /// <summary>
        /// Регистрация провайдера, если кодировка не поддерживается рантаймом
        /// </summary>
        public static void Register()
        {
            try
            {
                // The returned encoding is discarded. The call only probes support, and an
                // exception here is what leads to registration.
                Encoding.GetEncoding("windows-1252");
                PrintCommand.Logger?.Info(
                    "[LegacyEncodingProvider] Кодировка windows-1252 поддерживается рантаймом. Регистрация не требуется",
                    nameof(Register));
            }
            catch (Exception ex)
            {
                try
                {
                    // A failure to register is logged rather than rethrown, so Register never
                    // throws to its caller.
                    Encoding.RegisterProvider(new LegacyEncodingProvider());
                    PrintCommand.Logger?.Info(
                        "[LegacyEncodingProvider] Кодировка windows-1252 не поддерживается рантаймом (" + ex.Message +
                        "). Зарегистрирована подмена на Latin1 (ISO-8859-1)",
                        nameof(Register));
                }
                catch (Exception exRegister)
                {
                    PrintCommand.Logger?.Error(
                        "[LegacyEncodingProvider] Не удалось зарегистрировать провайдер кодировок. " +
                        "Добавление водяного знака может завершаться ошибкой создания шрифта",
                        exRegister,
                        nameof(Register));
                }
            }
        }

        /// <summary>
        /// Null means this provider does not handle the code page: 1251 gives Latin1, 65001 gives
        /// null. 28591 is not in the set, so the inner lookup is not substituted again by this
        /// provider.
        /// </summary>
        public override Encoding GetEncoding(int codepage) =>
            SubstitutedCodePages.Contains(codepage) ? Encoding.GetEncoding(Latin1CodePage) : null;

        public override Encoding GetEncoding(string name) =>
            name != null && SubstitutedNames.Contains(name) ? Encoding.GetEncoding(Latin1CodePage) : null;
    }
}
