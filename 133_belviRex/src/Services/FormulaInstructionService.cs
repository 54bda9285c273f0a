/*
 * A singleton that loads the Markdown help text for formula functions. The text is embedded as a
 * resource for the current ModPlus language and passed to InstructionMarkdownParser, which builds
 * an InstructionDocument. The Markdown is cached under a lock together with the language it was
 * read for, and it is reloaded when the language changes. A missing resource is cached as an empty
 * string, so LoadDocument returns InstructionDocument.Empty without searching for the resource
 * again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace belviRex.Services
{
    /// <summary>
    /// Provides localized documentation for supported syntax-Lite formula functions.
    /// </summary>
    public sealed class FormulaInstructionService
    {
        /// <summary>
        /// Lazy creates the single instance on first access to Instance.
        /// </summary>
        private static readonly Lazy<FormulaInstructionService> _instance =
            new Lazy<FormulaInstructionService>(() => new FormulaInstructionService());

        private readonly object _lock = new object();
        private string _markdown;
        /// <summary>
        /// The language that _markdown was loaded for; a mismatch forces a reload.
        /// </summary>
        private string _cachedLanguage;

        public static FormulaInstructionService Instance => _instance.Value;

        private FormulaInstructionService()
        {
        }

        /// <summary>
        /// Loads the localized Markdown source and converts it into a FlowDocument for the UI.
        /// </summary>
        public InstructionDocument LoadDocument()
        {
            var content = GetCachedMarkdown();
            // Whitespace-only content also yields Empty. The parser's second argument is a
            // localized string taken from the language items.
            return string.IsNullOrWhiteSpace(content)
                ? InstructionDocument.Empty
                : InstructionMarkdownParser.Parse(content, ModPlusAPI.Language.GetItem("t133"));
        }

        private string GetCachedMarkdown()
        {
            var currentLanguage = ModPlusAPI.Language.CurrentLanguageName;

            lock (_lock)
            {
                // An empty string counts as cached too, so a language with no resource is not
                // looked up again.
                if (_markdown != null && _cachedLanguage == currentLanguage)
                    return _markdown;

                var assembly = Assembly.GetExecutingAssembly();
                var resource = assembly.GetManifestResourceStream(ResolveResourceName());

                if (resource is null)
                {
                    _markdown = string.Empty;
                    _cachedLanguage = currentLanguage;
                    return _markdown;
                }

                // Both the stream and the reader are disposed once the text is read.
                using (resource)
                using (var reader = new StreamReader(resource, Encoding.UTF8))
                {
                    _markdown = reader.ReadToEnd();
                    _cachedLanguage = currentLanguage;
                    return _markdown;
                }
            }
        }

        private static string ResolveResourceName()
        {
            var language = ModPlusAPI.Language.CurrentLanguageName;

            // Languages not listed fall back to the Russian file when IsCIS is true and to the
            // English file otherwise.
            return language switch
            {
                "ru-RU" => "belviRex.Resources.FormulaInstruction_ru.md",
                "en-US" => "belviRex.Resources.FormulaInstruction_en.md",
                "uk-UA" => "belviRex.Resources.FormulaInstruction_uk.md",
                "de-DE" => "belviRex.Resources.FormulaInstruction_de.md",
                "es-ES" => "belviRex.Resources.FormulaInstruction_es.md",
                "zh-CN" => "belviRex.Resources.FormulaInstruction_zh.md",
                "fr-FR" => "belviRex.Resources.FormulaInstruction_fr.md",
                "pt-BR" => "belviRex.Resources.FormulaInstruction_pt.md",
                "uz-Latn-UZ" => "belviRex.Resources.FormulaInstruction_uz.md",
                _ => ModPlusAPI.Language.IsCIS()
                    ? "belviRex.Resources.FormulaInstruction_ru.md"
                    : "belviRex.Resources.FormulaInstruction_en.md"
            };
        }
    }
}
