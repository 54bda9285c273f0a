/*
 * Loads a language-specific Markdown instruction from the assembly's embedded resources and parses
 * it into an InstructionDocument. A single lazily created instance keeps the text, and the
 * language it was read for, under a lock. The resource is read again only when the current
 * ModPlusAPI language changes. LoadDocument takes the cached text and returns the shared empty
 * document for blank text; otherwise it hands the text to InstructionMarkdownParser.Parse together
 * with a localized string.
 */
using System;
using System.IO;
using System.Text;
using belviRex.Models;

namespace belviRex.Services
{
    public sealed class FormulaInstructionService
    {
        /// <summary>
        /// Lazy creates one instance in a thread-safe way on first use of Instance, and the private
        /// constructor prevents any other instance.
        /// </summary>
        private static readonly Lazy<FormulaInstructionService> _instance = new Lazy<FormulaInstructionService>(() => new FormulaInstructionService());
        private readonly object _lock = new object();
        private string _markdown;
        private string _cachedLanguage;

        /// <summary>
        /// Synchronous method to load the instruction document.
        /// </summary>
        public InstructionDocument LoadDocument()
        {
            var md = GetCachedMarkdown();
            if (string.IsNullOrWhiteSpace(md))
                return InstructionDocument.Empty;
            return InstructionMarkdownParser.Parse(md, ModPlusAPI.Language.GetItem("t133"));
        }

        public static FormulaInstructionService Instance => _instance.Value;

        private FormulaInstructionService()
        {
        }

        private string GetCachedMarkdown()
        {
            var currentLanguage = ModPlusAPI.Language.CurrentLanguageName;

            lock (_lock)
            {
                // A cache hit needs both cached text and a matching language. An empty string
                // cached for a missing resource also counts as a hit, so that resource is not
                // looked up again until the language changes.
                if (_markdown != null && _cachedLanguage == currentLanguage)
                    return _markdown;

                var assembly = System.Reflection.Assembly.GetExecutingAssembly();

                using (var stream = assembly.GetManifestResourceStream(ResolveResourceName()))
                {
                    // With no resource of that name, an empty string is cached, which LoadDocument
                    // turns into InstructionDocument.Empty.
                    if (stream == null)
                    {
                        _markdown = string.Empty;
                        _cachedLanguage = currentLanguage;
                        return _markdown;
                    }

                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        _markdown = reader.ReadToEnd();
                        _cachedLanguage = currentLanguage;
                        return _markdown;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the current language name to a resource name. Any language not listed falls back to
        /// the Russian file when IsCIS is true and to the English file otherwise.
        /// </summary>
        private static string ResolveResourceName()
        {
            var lang = ModPlusAPI.Language.CurrentLanguageName;
            switch (lang)
            {
                case "ru-RU": return "belviRex.Resources.FormulaInstruction_ru.md";
                case "en-US": return "belviRex.Resources.FormulaInstruction_en.md";
                case "uk-UA": return "belviRex.Resources.FormulaInstruction_uk.md";
                case "de-DE": return "belviRex.Resources.FormulaInstruction_de.md";
                case "es-ES": return "belviRex.Resources.FormulaInstruction_es.md";
                case "zh-CN": return "belviRex.Resources.FormulaInstruction_zh.md";
                case "fr-FR": return "belviRex.Resources.FormulaInstruction_fr.md";
                case "pt-BR": return "belviRex.Resources.FormulaInstruction_pt.md";
                case "uz-Latn-UZ": return "belviRex.Resources.FormulaInstruction_uz.md";
                default:
                    return ModPlusAPI.Language.IsCIS()
                        ? "belviRex.Resources.FormulaInstruction_ru.md"
                        : "belviRex.Resources.FormulaInstruction_en.md";
            }
        }
    }
}
