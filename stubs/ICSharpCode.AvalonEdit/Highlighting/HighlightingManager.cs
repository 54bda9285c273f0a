// Stand-in of AvalonEdit: the registry of highlighting definitions by name and file extension.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Registered highlighting definitions
    /// </summary>
    public class HighlightingManager
    {
        /// <summary>
        /// The registry starts empty in this stub, unlike AvalonEdit, whose shared Instance already
        /// holds its built-in definitions when first used.
        /// </summary>
        private readonly Dictionary<string, IHighlightingDefinition> _byName = new();
        private readonly Dictionary<string, IHighlightingDefinition> _byExtension = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The shared registry
        /// </summary>
        public static HighlightingManager Instance { get; } = new HighlightingManager();

        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
        {
            if (highlighting == null)
                throw new ArgumentNullException(nameof(highlighting));
            lock (_byName)
            {
                if (name != null)
                    _byName[name] = highlighting;
                foreach (var extension in extensions ?? Array.Empty<string>())
                    _byExtension[extension] = highlighting;
            }
        }

        public IHighlightingDefinition GetDefinition(string name)
        {
            lock (_byName)
                return _byName.TryGetValue(name, out var definition) ? definition : null;
        }

        public IHighlightingDefinition GetDefinitionByExtension(string extension)
        {
            lock (_byName)
                return _byExtension.TryGetValue(extension, out var definition) ? definition : null;
        }
    }
}
