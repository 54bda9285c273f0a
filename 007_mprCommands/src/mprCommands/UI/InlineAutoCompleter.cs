/*
 * Adds inline autocompletion of command names to a WPF TextBox. On each user edit, OnTextChanged
 * records the typed text. If that text matches no command, it may retype it in another keyboard
 * layout that does match. When text was appended at the end, it fills in the best-ranked command
 * that can complete it and selects the added tail, so further typing replaces it. MoveSuggestion
 * cycles through the sorted visible candidates, and CancelSuggestion restores the typed text.
 * Every text change the completer makes itself runs inside Suspend, so the handler does not treat
 * it as user input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using mprCommands.Models;
using mprCommands.Services;

namespace mprCommands.UI
{
    public class InlineAutoCompleter
    {
        /// <summary>
        /// Layout correction is tried only on texts of two or more characters, so a single typed
        /// letter never switches layouts.
        /// </summary>
        private const int MinLengthForLayoutCorrection = 2;
        private readonly TextBox _textBox;
        private readonly Func<IEnumerable<CommandInfo>> _candidatesProvider;
        private readonly CommandWeightComparer _comparer = new CommandWeightComparer();
        /// <summary>
        /// Number of open Suspend scopes; while it is above zero, OnTextChanged ignores edits, and
        /// nested scopes work.
        /// </summary>
        private int _suspendCount;
        /// <summary>
        /// _typedText is what the user entered, after any layout correction. _completedText is the
        /// box text after a suggestion was filled in. _completionStart is the index where the
        /// filled-in, selected part begins.
        /// </summary>
        private string _typedText;
        private string _completedText;
        private int _completionStart;
        /// <summary>
        /// Candidates for the current typed text, sorted by the weight comparer; reset to null on
        /// every user edit and rebuilt lazily by GetVisibleCandidates.
        /// </summary>
        private List<CommandInfo> _visibleCandidates;
        /// <summary>
        /// A nonzero source means a layout pair was found, and later inserted text is converted
        /// from the source layout to the target layout. This lasts until the box is emptied or a
        /// conversion fails.
        /// </summary>
        private IntPtr _correctionSource;
        private IntPtr _correctionTarget;

        public InlineAutoCompleter(TextBox textBox, Func<IEnumerable<CommandInfo>> candidatesProvider)
        {
            _textBox = textBox ?? throw new ArgumentNullException(nameof(textBox));
            _candidatesProvider = candidatesProvider ?? throw new ArgumentNullException(nameof(candidatesProvider));
            // Starting from the box's current text lets a new completer continue from text already
            // present.
            _typedText = _textBox.Text ?? string.Empty;
            _textBox.TextChanged += OnTextChanged;
        }

        public event EventHandler StateChanged;

        public string TypedText => _typedText;

        public CommandInfo SuggestedCommand { get; private set; }

        /// <summary>
        /// A completion counts as active only while the box still shows exactly the filled-in text,
        /// so an edit made while suspended makes it false.
        /// </summary>
        public bool HasActiveCompletion => SuggestedCommand != null
                                           && _completedText != null
                                           && _textBox.Text == _completedText;

        /// <summary>
        /// Returns the best-weighted command whose name equals the typed text, ignoring case, and
        /// that CanShow for it. Empty text gives null.
        /// </summary>
        public CommandInfo FindExactMatch()
        {
            if (string.IsNullOrEmpty(_typedText))
                return null;

            return FindBestMatch(commandInfo =>
                string.Equals(
                    commandInfo.Button.Name,
                    _typedText,
                    StringComparison.OrdinalIgnoreCase)
                && commandInfo.CanShow(_typedText));
        }

        /// <summary>
        /// Reselects the filled-in tail of an active completion; does nothing otherwise.
        /// </summary>
        public void RestoreCompletionSelection()
        {
            if (!HasActiveCompletion)
                return;

            _textBox.Select(
                _completionStart,
                _completedText.Length - _completionStart);
        }

        /// <summary>
        /// Steps the suggestion by offset through the sorted visible candidates, wrapping at both
        /// ends. It returns false (key not handled) for a zero offset, empty typed text or no
        /// candidates.
        /// </summary>
        public bool MoveSuggestion(int offset)
        {
            if (offset == 0 || string.IsNullOrEmpty(_typedText))
                return false;

            List<CommandInfo> candidates = GetVisibleCandidates();
            if (candidates.Count == 0)
                return false;

            int currentIndex = SuggestedCommand is null
                ? -1
                : candidates.FindIndex(commandInfo => ReferenceEquals(commandInfo, SuggestedCommand));
            int index;
            // With no current suggestion, a positive offset starts at the first candidate and a
            // negative one at the last.
            if (currentIndex < 0)
            {
                index = offset > 0 ? 0 : candidates.Count - 1;
            }
            else
            {
                // The C# remainder keeps the sign of the left operand: with 3 candidates, index 0
                // and offset -1 give -1, which is shifted to 2.
                index = (currentIndex + offset) % candidates.Count;
                if (index < 0)
                    index += candidates.Count;
            }

            CommandInfo previous = SuggestedCommand;
            ApplySuggestion(candidates[index]);
            // StateChanged fires only when the suggestion actually changed; with a single
            // candidate, repeated moves reapply it without firing.
            if (!ReferenceEquals(previous, SuggestedCommand))
                StateChanged?.Invoke(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Drops the suggestion and restores the typed text with the caret at its end. It returns
        /// false when no completion is active, so the key is not handled.
        /// </summary>
        public bool CancelSuggestion()
        {
            if (!HasActiveCompletion)
                return false;

            SuggestedCommand = null;
            _completedText = null;
            using (Suspend())
            {
                _textBox.Text = _typedText;
                _textBox.CaretIndex = _typedText.Length;
            }

            StateChanged?.Invoke(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Each call increments the counter, and the returned object decrements it on its first
        /// Dispose, so it belongs in a using block.
        /// </summary>
        public IDisposable Suspend()
        {
            _suspendCount++;
            return new Suspension(this);
        }

        /// <summary>
        /// The box holds this completer through the handler until Detach removes it.
        /// </summary>
        public void Detach()
        {
            _textBox.TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suspendCount > 0)
                return;

            string text = _textBox.Text ?? string.Empty;
            string previousTypedText = _typedText;
            CommandInfo previousSuggestion = SuggestedCommand;
            // This counts as an insertion only when characters were added, the box is not empty,
            // nothing is selected and the caret is at the end. Deletions, mid-text edits and
            // replaced selections get no correction and no suggestion.
            bool isTextInserted = e.Changes.Sum(change => change.AddedLength) > 0
                                  && text.Length > 0
                                  && _textBox.SelectionLength == 0
                                  && _textBox.CaretIndex == text.Length;

            // Emptying the box ends any layout correction, so the next text is checked from
            // scratch.
            if (text.Length == 0)
                ResetLayoutCorrection();

            if (isTextInserted)
                text = CorrectLayout(text, e);
            // The suggestion is chosen with CanComplete on the possibly corrected text.
            CommandInfo exactMatch = isTextInserted
                ? FindBestMatch(commandInfo => commandInfo.CanComplete(text))
                : null;
            // All completion state is reset first, so an edit that is not an insertion leaves no
            // stale suggestion and the candidate cache is rebuilt for the new text.
            _typedText = text;
            _completedText = null;
            SuggestedCommand = null;
            _visibleCandidates = null;
            if (exactMatch != null)
                ApplySuggestion(exactMatch);

            if (previousTypedText != _typedText
                || !ReferenceEquals(previousSuggestion, SuggestedCommand))
                StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ApplySuggestion(CommandInfo commandInfo)
        {
            SuggestedCommand = commandInfo;
            string commandName = commandInfo.Button.Name;
            // If the name starts with the typed text, only its remaining part is appended and the
            // user's casing is kept. For example, typed "wa" with the name "Wall" gives "wa" +
            // "ll" = "wall", selected from index 2 for 2 characters. Otherwise the whole name
            // replaces the text and all of it is selected.
            bool hasPrefix = commandName.Length >= _typedText.Length
                             && commandName.StartsWith(
                                 _typedText,
                                 StringComparison.OrdinalIgnoreCase);
            _completedText = hasPrefix
                ? _typedText + commandName.Substring(_typedText.Length)
                : commandName;
            _completionStart = hasPrefix ? _typedText.Length : 0;
            using (Suspend())
            {
                _textBox.Text = _completedText;
                _textBox.Select(
                    _completionStart,
                    _completedText.Length - _completionStart);
            }
        }

        private string CorrectLayout(string text, TextChangedEventArgs e)
        {
            // Once a layout pair is known, only the newly added characters are converted;
            // otherwise the whole text is tried against the layout variants.
            string correctedText = _correctionSource != IntPtr.Zero
                ? ConvertAddedText(text, e)
                : StartLayoutCorrection(text);
            // A null or unchanged result means no correction, and the text stays as typed.
            if (correctedText == null || correctedText == text)
                return text;

            using (Suspend())
            {
                _textBox.Text = correctedText;
                _textBox.CaretIndex = correctedText.Length;
            }

            return correctedText;
        }

        private string StartLayoutCorrection(string text)
        {
            // Correction starts only for text of at least two characters that no candidate can
            // show. The first variant with a match wins and fixes the layout pair.
            if (text.Length < MinLengthForLayoutCorrection || HasMatch(text))
                return null;

            IList<KeyboardLayoutVariant> variants = KeyboardLayoutConverter.GetVariants(text);
            foreach (KeyboardLayoutVariant variant in variants)
            {
                if (!HasMatch(variant.Text))
                    continue;

                _correctionSource = variant.SourceLayout;
                _correctionTarget = variant.TargetLayout;
                return variant.Text;
            }

            return null;
        }

        /// <summary>
        /// Replaces each added segment with its converted form. If any segment cannot be converted,
        /// the layout pair is dropped and null leaves the text as typed.
        /// </summary>
        private string ConvertAddedText(string text, TextChangedEventArgs e)
        {
            var result = new StringBuilder(text);
            foreach (TextChange change in e.Changes)
            {
                if (change.AddedLength <= 0)
                    continue;

                string addedText = text.Substring(change.Offset, change.AddedLength);
                string convertedText = KeyboardLayoutConverter.Convert(
                    addedText,
                    _correctionSource,
                    _correctionTarget);
                if (convertedText == null)
                {
                    ResetLayoutCorrection();
                    return null;
                }

                result.Remove(change.Offset, change.AddedLength);
                result.Insert(change.Offset, convertedText);
            }

            return result.ToString();
        }

        private bool HasMatch(string text)
        {
            foreach (CommandInfo commandInfo in _candidatesProvider())
            {
                // Entries without a button name are skipped here, as in the other candidate scans.
                if (commandInfo?.Button?.Name is null)
                    continue;

                if (commandInfo.CanShow(text))
                    return true;
            }

            return false;
        }

        private void ResetLayoutCorrection()
        {
            _correctionSource = IntPtr.Zero;
            _correctionTarget = IntPtr.Zero;
        }

        private List<CommandInfo> GetVisibleCandidates()
        {
            if (_visibleCandidates != null)
                return _visibleCandidates;

            _visibleCandidates = _candidatesProvider()
                .Where(commandInfo =>
                    commandInfo?.Button?.Name != null
                    && commandInfo.CanShow(_typedText))
                .ToList();
            _visibleCandidates.Sort(_comparer);

            return _visibleCandidates;
        }

        /// <summary>
        /// A linear scan that returns the matching command the comparer orders first. On ties the
        /// earlier one in provider order stays, because only a strictly smaller command replaces
        /// the result.
        /// </summary>
        private CommandInfo FindBestMatch(Predicate<CommandInfo> predicate)
        {
            CommandInfo result = null;
            foreach (CommandInfo commandInfo in _candidatesProvider())
            {
                if (commandInfo?.Button?.Name is null
                    || !predicate(commandInfo))
                    continue;

                if (result is null || _comparer.Compare(commandInfo, result) < 0)
                    result = commandInfo;
            }

            return result;
        }

        private sealed class Suspension : IDisposable
        {
            private readonly InlineAutoCompleter _autoCompleter;
            private bool _isDisposed;

            public Suspension(InlineAutoCompleter autoCompleter)
            {
                _autoCompleter = autoCompleter;
            }

            public void Dispose()
            {
                // The guard makes repeated Dispose calls decrement the counter only once.
                if (_isDisposed)
                    return;

                _isDisposed = true;
                _autoCompleter._suspendCount--;
            }
        }
    }
}
