// Stand-in of the global keyboard and mouse hook library for running the add-ins here: the hook of the whole desktop
// is an object whose events the one that plays the host raises (no system hook is set).
namespace Gma.System.MouseKeyHook
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Windows.Forms;

    /// <summary>Keyboard events of the hook.</summary>
    public interface IKeyboardEvents
    {
        event KeyEventHandler KeyDown;

        event KeyEventHandler KeyUp;
    }

    /// <summary>Mouse events of the hook.</summary>
    public interface IMouseEvents
    {
        event MouseEventHandler MouseClick;
    }

    /// <summary>Keyboard and mouse events of the hook.</summary>
    public interface IKeyboardMouseEvents : IKeyboardEvents, IMouseEvents, IDisposable
    {
    }

    /// <summary>The hooks.</summary>
    public static class Hook
    {
        /// <summary>The events of the whole desktop: each call gives a new subscription, disposed on its own.</summary>
        public static IKeyboardMouseEvents GlobalEvents() => new GlobalEventsHook();

        /// <summary>The subscriptions not yet disposed (the one that plays the host raises their events).</summary>
        public static IList<GlobalEventsHook> Active { get; } = new List<GlobalEventsHook>();
    }

    /// <summary>A subscription to the events of the whole desktop.</summary>
    public class GlobalEventsHook : IKeyboardMouseEvents
    {
        internal GlobalEventsHook() => Hook.Active.Add(this);

        public event KeyEventHandler KeyDown;

        public event KeyEventHandler KeyUp;

        public event MouseEventHandler MouseClick;

        /// <summary>Raises a key press: down, then up.</summary>
        public void PressKey(Keys keys)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(keys));
            KeyUp?.Invoke(this, new KeyEventArgs(keys));
        }

        public void RaiseKeyDown(Keys keys) => KeyDown?.Invoke(this, new KeyEventArgs(keys));

        public void RaiseKeyUp(Keys keys) => KeyUp?.Invoke(this, new KeyEventArgs(keys));

        public void RaiseMouseClick(MouseButtons button, int x, int y) => MouseClick?.Invoke(this, new MouseEventArgs(button, 1, x, y, 0));

        public void Dispose() => Hook.Active.Remove(this);
    }

    /// <summary>A chord: a trigger key with the keys held with it.</summary>
    public class Combination
    {
        private Combination(Keys triggerKey, IEnumerable<Keys> chord)
        {
            TriggerKey = triggerKey;
            Chord = chord.ToList();
        }

        public Keys TriggerKey { get; }

        public IReadOnlyList<Keys> Chord { get; }

        /// <summary>Parses "Control+Shift+F": the last name is the trigger key, the others are held.</summary>
        public static Combination FromString(string trigger)
        {
            var keys = trigger.Split('+').Select(k => Parse(k.Trim())).ToList();
            return new Combination(keys.Last(), keys.Take(keys.Count - 1));
        }

        internal static Keys Parse(string name) => name switch
        {
            "Ctrl" => Keys.Control,
            _ => (Keys)Enum.Parse(typeof(Keys), name, true),
        };

        internal bool Matches(Keys pressed, ISet<Keys> held) =>
            pressed == TriggerKey && Chord.All(k => held.Contains(k));

        public override bool Equals(object obj) => obj is Combination c && c.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => string.Join("+", Chord.Concat(new[] { TriggerKey }));
    }

    /// <summary>Combinations pressed one after another.</summary>
    public class Sequence
    {
        private Sequence(IEnumerable<Combination> combinations) => Combinations = combinations.ToList();

        public IReadOnlyList<Combination> Combinations { get; }

        /// <summary>Parses "F,F" or "Control+K,Control+C".</summary>
        public static Sequence FromString(string text) => new Sequence(text.Split(',').Select(c => Combination.FromString(c.Trim())));

        public override bool Equals(object obj) => obj is Sequence s && s.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => string.Join(",", Combinations);
    }

    /// <summary>Actions bound to combinations and sequences of the keyboard events.</summary>
    public static class KeyboardEventsExtensions
    {
        /// <summary>Runs each action when its combination is pressed.</summary>
        public static void OnCombination(this IKeyboardEvents source, IEnumerable<KeyValuePair<Combination, Action>> map)
        {
            var held = new HashSet<Keys>();
            var actions = map.ToList();
            source.KeyDown += (_, e) =>
            {
                foreach (var pair in actions.Where(p => p.Key.Matches(e.KeyCode, Held(held, e))))
                    pair.Value();
                held.Add(e.KeyCode);
            };
            source.KeyUp += (_, e) => held.Remove(e.KeyCode);
        }

        /// <summary>Runs each action when its combinations are pressed one after another.</summary>
        public static void OnSequence(this IKeyboardEvents source, IEnumerable<KeyValuePair<Sequence, Action>> map)
        {
            var held = new HashSet<Keys>();
            var pressed = new List<Combination>();
            var actions = map.ToList();
            source.KeyDown += (_, e) =>
            {
                var current = held.ToHashSet();
                held.Add(e.KeyCode);
                foreach (var pair in actions)
                {
                    var combinations = pair.Key.Combinations;
                    var progress = pressed.Count < combinations.Count && combinations[pressed.Count].Matches(e.KeyCode, Held(current, e));
                    if (!progress)
                        continue;
                    pressed.Add(combinations[pressed.Count]);
                    if (pressed.Count == combinations.Count)
                    {
                        pressed.Clear();
                        pair.Value();
                    }

                    return;
                }

                pressed.Clear();
            };
            source.KeyUp += (_, e) => held.Remove(e.KeyCode);
        }

        private static ISet<Keys> Held(ISet<Keys> held, KeyEventArgs e)
        {
            var keys = new HashSet<Keys>(held);
            if (e.Control)
                keys.Add(Keys.Control);
            if (e.Shift)
                keys.Add(Keys.Shift);
            if (e.Alt)
                keys.Add(Keys.Alt);
            return keys;
        }
    }
}
