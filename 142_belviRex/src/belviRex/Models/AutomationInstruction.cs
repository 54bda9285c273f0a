/*
 * Parses an XML automation instruction into a read-only settings object, collecting problems as
 * localized errors and warnings instead of throwing. Parse checks the text, XML well-formedness
 * and root name, then Read fills each property from the root's child elements through small reader
 * helpers that all append to the shared Errors and Warnings lists. GetSingle, used by the
 * top-level readers, reports duplicate elements but still returns the first one. List readers trim
 * items, drop blanks and drop duplicates. Callers must check Errors, because any property whose
 * reading failed is left null, false or at its enum default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using belviRex.Enums;
using ModPlusAPI;

namespace belviRex.Models
{
    internal class AutomationInstruction
    {
        public const int SupportedVersion = 1;
        private const string RootName = "Automation";
        private const string StrategyElement = "Strategy";
        private const string RuleElement = "Rule";
        private const string IdAttribute = "Id";
        private const string NameAttribute = "Name";

        public List<string> Errors { get; } = new List<string>();

        /// <summary>
        /// Warnings record unknown elements or attributes that are ignored; they do not prevent the
        /// other properties from being set.
        /// </summary>
        public List<string> Warnings { get; } = new List<string>();

        /// <summary>
        /// Private, so instances come only from Parse, which always returns an object even when its
        /// Errors list is filled.
        /// </summary>
        private AutomationInstruction()
        {
        }

        public string LogFolder { get; private set; }

        public string ResultFolder { get; private set; }

        public AutomationResultFormat ResultFormat { get; private set; }

        public ProcessingMode Mode { get; private set; }

        public bool CollectFromLinkedFiles { get; private set; }

        public string ConfigurationFile { get; private set; }

        public ItemReference<Guid> Configuration { get; private set; }

        public List<StrategyReference> Strategies { get; private set; }

        public List<string> LinkedFiles { get; private set; }

        public bool CurrentView { get; private set; }

        public List<string> Views { get; private set; }

        public static AutomationInstruction Parse(string xml)
        {
            var result = new AutomationInstruction();

            // Null, empty or whitespace-only input stops here with a single error and no
            // properties set.
            if (string.IsNullOrWhiteSpace(xml))
            {
                result.Errors.Add(Language.GetItem("msg48"));
                return result;
            }

            XElement root;
            // Malformed XML becomes an error carrying the parser's message rather than an escaping
            // exception.
            try
            {
                root = XDocument.Parse(xml).Root;
            }
            catch (XmlException e)
            {
                result.Errors.Add(string.Format(Language.GetItem("msg49"), e.Message));
                return result;
            }

            // Only the local name is compared, so an Automation root in any namespace is accepted.
            if (root == null || root.Name.LocalName != RootName)
            {
                result.Errors.Add(string.Format(Language.GetItem("msg50"), RootName));
                return result;
            }

            result.Read(root);
            return result;
        }

        private void Read(XElement root)
        {
            LogFolder = ReadRequiredText(root, nameof(AutomationInstruction.LogFolder));

            // A missing Version attribute is accepted. A present one must equal SupportedVersion
            // after trimming: " 1 " passes and "2" adds an error. Reading continues in either
            // case.
            string version = root.Attribute("Version")?.Value;
            if (version != null && version.Trim() != SupportedVersion.ToString())
            {
                Errors.Add(string.Format(Language.GetItem("msg51"), version, SupportedVersion));
            }

            // Each unrecognised child name of the root is warned about once, however often it
            // repeats.
            var unknownRootElements = root
                .Elements()
                .Select(e => e.Name.LocalName)
                .Where(n => !KnownElements.Contains(n))
                .Distinct();
            foreach (string name in unknownRootElements)
            {
                Warnings.Add(string.Format(Language.GetItem("msg52"), name));
            }

            // Each required reader records its own error and returns null, default or false. This
            // lets every problem in the document be reported in one pass instead of stopping at
            // the first.
            ResultFolder = ReadRequiredText(root, nameof(AutomationInstruction.ResultFolder));
            ResultFormat = ReadRequiredEnum<AutomationResultFormat>(root, nameof(AutomationInstruction.ResultFormat));
            Mode = ReadRequiredEnum<ProcessingMode>(root, nameof(AutomationInstruction.Mode));
            CollectFromLinkedFiles = ReadRequiredBool(root, nameof(AutomationInstruction.CollectFromLinkedFiles));
            ConfigurationFile = ReadOptionalText(root, nameof(AutomationInstruction.ConfigurationFile));
            Configuration = ReadConfiguration(root);
            Strategies = ReadStrategies(root);
            LinkedFiles = ReadOptionalList(root, nameof(AutomationInstruction.LinkedFiles), "LinkedFile");
            ReadViews(root);
        }

        /// <summary>
        /// An absent Configuration yields null without error. A present one must carry exactly one
        /// of Id or Name.
        /// </summary>
        private ItemReference<Guid> ReadConfiguration(XElement root)
        {
            var configuration = GetSingle(root, nameof(AutomationInstruction.Configuration));
            return configuration == null
                ? null
                : ReadReference<Guid>(configuration, TryParseGuid, "msg111");
        }

        /// <summary>
        /// Returns null without error when Strategies is absent, and null with an error when it has
        /// no Strategy children. A strategy with an invalid reference is skipped, but its Rule
        /// elements are still read so their errors are reported too.
        /// </summary>
        private List<StrategyReference> ReadStrategies(XElement root)
        {
            var strategiesElement = GetSingle(root, nameof(AutomationInstruction.Strategies));
            if (strategiesElement == null)
                return null;

            WarnUnknownElements(strategiesElement, StrategyElement);
            var strategyElements = strategiesElement.Elements(StrategyElement).ToList();
            if (strategyElements.Count == 0)
            {
                Errors.Add(string.Format(Language.GetItem("msg62"), nameof(AutomationInstruction.Strategies)));
                return null;
            }

            var result = new List<StrategyReference>();
            foreach (var strategyElement in strategyElements)
            {
                var strategyRef = ReadReference<Guid>(strategyElement, TryParseGuid, "msg111");
                WarnUnknownElements(strategyElement, RuleElement);

                var ruleElements = strategyElement.Elements(RuleElement).ToList();
                // Rules stays null when the strategy lists no Rule elements, and becomes an empty
                // list when every listed rule was invalid. Distinct relies on ItemReference
                // equality, so two rules with the same Id or the same Name collapse to one.
                List<ItemReference<int>> rules = null;
                if (ruleElements.Count > 0)
                {
                    rules = ruleElements
                        .Select(e => ReadReference<int>(e, TryParseInt, "msg112"))
                        .Where(r => r != null)
                        .Distinct()
                        .ToList();
                }

                if (strategyRef != null)
                    result.Add(new StrategyReference(strategyRef, rules));
            }

            return result;
        }

        /// <summary>
        /// Exactly one of the Id and Name attributes must be present; having both or neither is an
        /// error. Id is trimmed and parsed with the supplied parser, and invalidIdMessageKey
        /// selects the error when parsing fails. Name is trimmed and must not be blank. Namespace
        /// declarations are not counted as unknown attributes.
        /// </summary>
        private ItemReference<TId> ReadReference<TId>(XElement element, TryParse<TId> tryParseId,
            string invalidIdMessageKey)
            where TId : struct
        {
            string elementName = element.Name.LocalName;
            var unknownNames = element.Attributes()
                .Where(a => !a.IsNamespaceDeclaration)
                .Select(a => a.Name.LocalName)
                .Where(n => n != IdAttribute && n != NameAttribute);
            foreach (string name in unknownNames)
            {
                Warnings.Add(string.Format(Language.GetItem("msg114"), name, elementName));
            }

            var idAttribute = element.Attribute(IdAttribute);
            var nameAttribute = element.Attribute(NameAttribute);
            if ((idAttribute == null) == (nameAttribute == null))
            {
                Errors.Add(string.Format(Language.GetItem("msg110"), elementName));
                return null;
            }

            if (idAttribute != null)
            {
                string idValue = idAttribute.Value.Trim();
                if (tryParseId(idValue, out var id))
                    return new ItemReference<TId>(id, null);

                Errors.Add(string.Format(Language.GetItem(invalidIdMessageKey), elementName, idValue));
                return null;
            }

            string nameValue = nameAttribute.Value.Trim();
            if (nameValue.Length == 0)
            {
                Errors.Add(string.Format(Language.GetItem("msg113"), elementName));
                return null;
            }

            return new ItemReference<TId>(null, nameValue);
        }

        /// <summary>
        /// Names of the root children that Read understands; any other child only earns a warning.
        /// </summary>
        private static readonly HashSet<string> KnownElements = new HashSet<string>
        {
            nameof(AutomationInstruction.LogFolder),
            nameof(AutomationInstruction.ResultFolder),
            nameof(AutomationInstruction.ResultFormat),
            nameof(AutomationInstruction.Mode),
            nameof(AutomationInstruction.CollectFromLinkedFiles),
            nameof(AutomationInstruction.ConfigurationFile),
            nameof(AutomationInstruction.Configuration),
            nameof(AutomationInstruction.Strategies),
            nameof(AutomationInstruction.LinkedFiles),
            nameof(AutomationInstruction.Views)
        };

        /// <summary>
        /// Identifies an item either by Id or by Name, and ReadReference sets only one of them.
        /// Equality compares both fields, while the hash uses whichever field is set.
        /// </summary>
        internal sealed class ItemReference<TId> : IEquatable<ItemReference<TId>>
            where TId : struct
        {
            public ItemReference(TId? id, string name)
            {
                Id = id;
                Name = name;
            }

            public TId? Id { get; }

            public string Name { get; }

            public override string ToString() => Id?.ToString() ?? Name;

            public bool Equals(ItemReference<TId> other) =>
                other is not null && Id.Equals(other.Id) && Name == other.Name;

            public override bool Equals(object obj) => Equals(obj as ItemReference<TId>);

            public override int GetHashCode() => Id?.GetHashCode() ?? Name?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Pairs a strategy reference with its rule list, which is null when no Rule elements were
        /// given.
        /// </summary>
        internal sealed class StrategyReference
        {
            public StrategyReference(ItemReference<Guid> strategy, List<ItemReference<int>> rules)
            {
                Strategy = strategy;
                Rules = rules;
            }

            public ItemReference<Guid> Strategy { get; }

            public List<ItemReference<int>> Rules { get; }
        }

        /// <summary>
        /// Shared signature of TryParseGuid and TryParseInt, so ReadReference can parse either id
        /// type.
        /// </summary>
        private delegate bool TryParse<T>(string value, out T result);

        /// <summary>
        /// Warns once per distinct child name of parent that differs from knownElement. The callers
        /// then read only knownElement children, so the other children are ignored.
        /// </summary>
        private void WarnUnknownElements(XElement parent, string knownElement)
        {
            var unknownElements = parent.Elements()
                .Select(e => e.Name.LocalName)
                .Where(n => n != knownElement)
                .Distinct();
            foreach (string name in unknownElements)
            {
                Warnings.Add(string.Format(Language.GetItem("msg60"), name, parent.Name.LocalName));
            }
        }

        /// <summary>
        /// Rejects Guid.Empty as well as text that does not parse as a GUID.
        /// </summary>
        private static bool TryParseGuid(string value, out Guid result) =>
            Guid.TryParse(value, out result) && result != Guid.Empty;

        /// <summary>
        /// NumberStyles.None allows only digits, so "12" gives 12 while "-3", "+3" and "1,000"
        /// fail. ReadReference has already trimmed the value.
        /// </summary>
        private static bool TryParseInt(string value, out int result) =>
            int.TryParse(value, System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out result);

        /// <summary>
        /// CurrentView stays false when the attribute is absent or invalid. When it is true, any
        /// View element is an error and Views stays null. Otherwise the View list is read and must
        /// yield at least one name.
        /// </summary>
        private void ReadViews(XElement root)
        {
            var viewsElement = GetSingle(root, nameof(AutomationInstruction.Views));
            if (viewsElement == null)
                return;

            string currentViewValue = viewsElement.Attribute("CurrentView")?.Value;
            if (currentViewValue is not null)
            {
                if (TryParseBool(currentViewValue, out bool currentView))
                    CurrentView = currentView;
                else
                {
                    Errors.Add(string.Format(Language.GetItem("msg58"), "CurrentView",
                        nameof(AutomationInstruction.Views)));
                }
            }

            bool hasViewElements = viewsElement.Elements("View").Any();
            if (CurrentView)
            {
                if (hasViewElements)
                {
                    Errors.Add(string.Format(Language.GetItem("msg59"), nameof(AutomationInstruction.Views),
                        "CurrentView"));
                }
            }
            else
            {
                Views = ReadList(viewsElement, "View");
            }
        }

        /// <summary>
        /// A missing element and blank text produce different errors; the returned text is trimmed.
        /// </summary>
        private string ReadRequiredText(XElement root, string name)
        {
            var element = GetSingle(root, name);
            if (element == null)
            {
                Errors.Add(string.Format(Language.GetItem("msg53"), name));
                return null;
            }

            string value = element.Value.Trim();
            if (value.Length == 0)
            {
                Errors.Add(string.Format(Language.GetItem("msg54"), name));
                return null;
            }

            return value;
        }

        /// <summary>
        /// Absence is allowed and returns null silently, but an element that is present yet blank
        /// is an error.
        /// </summary>
        private string ReadOptionalText(XElement root, string name)
        {
            var element = GetSingle(root, name);
            if (element == null)
                return null;

            string value = element.Value.Trim();
            if (value.Length == 0)
            {
                Errors.Add(string.Format(Language.GetItem("msg55"), name));
                return null;
            }

            return value;
        }

        /// <summary>
        /// Matches the text against member names ignoring case, so numeric text such as "1", which
        /// Enum.Parse alone would accept, is rejected here. On failure the error lists every member
        /// name and the enum default is returned.
        /// </summary>
        private T ReadRequiredEnum<T>(XElement root, string name)
            where T : struct, Enum
        {
            string value = ReadRequiredText(root, name);
            if (value is null)
                return default;

            string matchedName = Enum.GetNames(typeof(T))
                .FirstOrDefault(n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase));
            if (matchedName is null)
            {
                Errors.Add(string.Format(Language.GetItem("msg56"), value, name,
                    string.Join(", ", Enum.GetNames(typeof(T)))));
                return default;
            }

            return (T)Enum.Parse(typeof(T), matchedName);
        }

        /// <summary>
        /// Only true or false in any letter case are accepted. Anything else, such as 1 or yes, is
        /// an error and yields false.
        /// </summary>
        private bool ReadRequiredBool(XElement root, string name)
        {
            string value = ReadRequiredText(root, name);
            if (value is null)
                return false;

            if (TryParseBool(value, out bool result))
                return result;

            Errors.Add(string.Format(Language.GetItem("msg57"), name));
            return false;
        }

        private List<string> ReadOptionalList(XElement root, string listName, string itemName)
        {
            var listElement = GetSingle(root, listName);
            return listElement is null ? null : ReadList(listElement, itemName);
        }

        /// <summary>
        /// Trims each item, adds one error if any item is blank, then drops blanks and duplicates
        /// while keeping first-occurrence order. For example, items " a ", "", "a", "b" add one
        /// blank-item error and return [a, b]. A list left empty is an error and returns null.
        /// </summary>
        private List<string> ReadList(XElement listElement, string itemName)
        {
            string listName = listElement.Name.LocalName;
            WarnUnknownElements(listElement, itemName);

            var result = listElement.Elements(itemName)
                .Select(e => e.Value.Trim())
                .ToList();
            if (result.Any(i => i.Length == 0))
            {
                Errors.Add(string.Format(Language.GetItem("msg61"), listName, itemName));
            }

            result = result
                .Where(i => i.Length > 0)
                .Distinct()
                .ToList();

            if (result.Count == 0)
            {
                Errors.Add(string.Format(Language.GetItem("msg62"), listName));
                return null;
            }

            return result;
        }

        /// <summary>
        /// Duplicates are reported as an error, but the first matching child is still returned so
        /// reading can go on. Null means the element is absent.
        /// </summary>
        private XElement GetSingle(XElement root, string name)
        {
            var elements = root.Elements(name).ToList();
            if (elements.Count > 1)
            {
                Errors.Add(string.Format(Language.GetItem("msg63"), name));
            }

            return elements.FirstOrDefault();
        }

        /// <summary>
        /// Trims and lower-cases with the invariant culture, so " TRUE " parses as true.
        /// </summary>
        private static bool TryParseBool(string value, out bool result)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "true":
                    result = true;
                    return true;
                case "false":
                    result = false;
                    return true;
                default:
                    result = false;
                    return false;
            }
        }
    }
}
