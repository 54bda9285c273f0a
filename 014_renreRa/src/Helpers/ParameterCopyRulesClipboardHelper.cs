namespace renreRa.Helpers
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using Models;

    /// <summary>
    /// Копирование правил копирования параметров через буфер обмена: по строке на правило, "из" и "в" через табуляцию
    /// </summary>
    public static class ParameterCopyRulesClipboardHelper
    {
        private const string Header = "renreRa.ParameterCopyRules";

        /// <summary>Есть правила для копирования</summary>
        /// <param name="rules">Правила</param>
        public static bool CanCopy(ObservableCollection<ParameterCopyRule> rules) => rules.Any(r => r.Valid);

        /// <summary>Скопировать заполненные правила в буфер обмена</summary>
        /// <param name="rules">Правила</param>
        public static void Copy(ObservableCollection<ParameterCopyRule> rules) =>
            Clipboard.SetText(ToText(rules));

        /// <summary>В списке есть место, а в буфере обмена - скопированные правила</summary>
        /// <param name="rules">Правила</param>
        /// <param name="maxCount">Наибольшее число правил</param>
        public static bool CanPaste(ObservableCollection<ParameterCopyRule> rules, int maxCount) =>
            rules.Count(r => r.Valid) < maxCount && Clipboard.ContainsText() && FromText(Clipboard.GetText()).Any();

        /// <summary>
        /// Вставить правила из буфера обмена: пустые правила списка заменяются, повторы не добавляются, число правил не
        /// превышает наибольшее
        /// </summary>
        /// <param name="rules">Правила</param>
        /// <param name="maxCount">Наибольшее число правил</param>
        public static void Paste(ObservableCollection<ParameterCopyRule> rules, int maxCount) =>
            Paste(rules, FromText(Clipboard.GetText()), maxCount);

        /// <summary>Текст правил для буфера обмена</summary>
        /// <param name="rules">Правила</param>
        private static string ToText(ObservableCollection<ParameterCopyRule> rules) =>
            string.Join(Environment.NewLine, new[] { Header }.Concat(rules.Where(r => r.Valid).Select(r => $"{r.From}\t{r.To}")));

        /// <summary>Правила из текста буфера обмена</summary>
        /// <param name="text">Текст</param>
        private static ParameterCopyRule[] FromText(string text)
        {
            var lines = (text ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.FirstOrDefault() != Header)
                return Array.Empty<ParameterCopyRule>();
            return lines.Skip(1)
                .Select(l => l.Split('\t'))
                .Where(p => p.Length == 2)
                .Select(p => new ParameterCopyRule { From = p[0], To = p[1] })
                .Where(r => r.Valid)
                .ToArray();
        }

        /// <summary>Вставить правила в список</summary>
        /// <param name="rules">Правила списка</param>
        /// <param name="pasted">Вставляемые правила</param>
        /// <param name="maxCount">Наибольшее число правил</param>
        private static void Paste(ObservableCollection<ParameterCopyRule> rules, ParameterCopyRule[] pasted, int maxCount)
        {
            foreach (var empty in rules.Where(r => !r.Valid).ToList())
                rules.Remove(empty);
            foreach (var rule in pasted)
            {
                if (rules.Count >= maxCount)
                    break;
                if (!rules.Any(r => r.From == rule.From && r.To == rule.To))
                    rules.Add(rule);
            }
        }
    }
}
