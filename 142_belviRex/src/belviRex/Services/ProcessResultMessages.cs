/*
 * Turns an ExpressionProcessResult into a localized message and an event type (success, skipped or
 * failed) through a lookup table keyed by the result's type. Each entry pairs a message builder
 * with an event type. The builder reads only the result fields its language template needs, and
 * the template is resolved on every call. The static constructor checks that the table covers the
 * enum, except for three types that deliberately have no message. A gap therefore fails on first
 * use of the class rather than on some later result.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using Enums;
    using Models;
    using Models.Report;
    using ModPlusAPI;

    /// <summary>Human-readable messages for <see cref="ExpressionProcessResult"/> (one entry per <see cref="ProcessResultType"/>)</summary>
    internal static class ProcessResultMessages
    {
        /// <summary>
        /// Builders are lambdas, so Language.GetItem runs when Get is called, not when this table
        /// is built. Most entries go through Format, which uppercases the first letter. A few call
        /// string.Format or concatenate directly and keep the template's own casing. Several types
        /// reuse one template and differ only in event type or argument.
        /// </summary>
        private static readonly Dictionary<ProcessResultType, MessageDescriptor> Messages =
            new Dictionary<ProcessResultType, MessageDescriptor>
            {
                [ProcessResultType.SkipSameValue] = new MessageDescriptor(
                    r => Format("msg14", r.ParameterToSetName),
                    EventType.Skipped),

                [ProcessResultType.Exception] = new MessageDescriptor(
                    r => NotProcessed(r.ExceptionMessage),
                    EventType.Failed),

                [ProcessResultType.InvalidExpression] = new MessageDescriptor(
                    r => Format("err32", r.ExceptionMessage),
                    EventType.Failed),

                [ProcessResultType.TargetParameterNotFound] = new MessageDescriptor(
                    r => Format("err33", r.ParameterToSetName),
                    EventType.Failed),

                [ProcessResultType.SkipEmptyByFormulaOption] = new MessageDescriptor(
                    _ => Utils.GetWithFirstLetterUpper(Language.GetItem("err42")),
                    EventType.Skipped),

                [ProcessResultType.RevitNotSet] = new MessageDescriptor(
                    r => Language.GetItem("err34") + " \"" + r.ParameterToSetName + "\"",
                    EventType.Failed),

                [ProcessResultType.InsulationNotFound] = new MessageDescriptor(
                    r => string.Format(Language.GetItem("err63"), r.ValueToSet),
                    EventType.Failed),

                [ProcessResultType.ReferenceNotFound] = new MessageDescriptor(
                    r => Format("err36", r.ValueToSet, r.ParameterToSetName),
                    EventType.Failed),

                [ProcessResultType.ReadOnlyParameter] = new MessageDescriptor(
                    r => Format("err37", r.ParameterToSetName),
                    EventType.Failed),

                [ProcessResultType.ValueNotInteger] = new MessageDescriptor(
                    r => Format("err38", r.ParameterToSetName, r.ValueToSet),
                    EventType.Failed),

                [ProcessResultType.UndefinedParameterType] = new MessageDescriptor(
                    r => Format("err41", r.ParameterToSetName),
                    EventType.Failed),

                [ProcessResultType.NotFoundValidType] = new MessageDescriptor(
                    r => Format("err43", r.ValueToSet),
                    EventType.Failed),

                [ProcessResultType.TypeWithSameNameExists] = new MessageDescriptor(
                    r => Format("err44", r.ValueToSet),
                    EventType.Failed),

                [ProcessResultType.WorksetNotFound] = new MessageDescriptor(
                    r => Format("err57", r.ValueToSet),
                    EventType.Failed),

                [ProcessResultType.NoAssignmentData] = new MessageDescriptor(
                    _ => Language.GetItem("err66"),
                    EventType.Failed),

                [ProcessResultType.UnableSetToSourceFromLink] = new MessageDescriptor(
                    _ => Language.GetItem("err69"),
                    EventType.Failed),

                [ProcessResultType.EditedByOtherUser] = new MessageDescriptor(
                    r => string.Format(Language.GetItem("err70"), r.ParameterToSetName),
                    EventType.Skipped),

                [ProcessResultType.UnableSetToElementFromLink] = new MessageDescriptor(
                    _ => Language.GetItem("err72"),
                    EventType.Failed),

                [ProcessResultType.CheckSuccess] = new MessageDescriptor(
                    CheckSuccessMessage,
                    EventType.Success),

                [ProcessResultType.CheckFailed] = new MessageDescriptor(
                    CheckFailedMessage,
                    EventType.Failed),

                [ProcessResultType.SkipElement] = new MessageDescriptor(
                    _ => Language.GetItem("msg38"),
                    EventType.Skipped),

                [ProcessResultType.SkipCheckOnlyExpression] = new MessageDescriptor(
                    _ => Language.GetItem("msg41"),
                    EventType.Skipped),

                [ProcessResultType.SkipEmptyGroupKey] = new MessageDescriptor(
                    _ => Language.GetItem("msg44"),
                    EventType.Skipped),

                [ProcessResultType.SourceParameterNotFound] = new MessageDescriptor(
                    r => Format("err33", r.ParameterToSetName),
                    EventType.Failed),

                [ProcessResultType.SkipNoMatchedSource] = new MessageDescriptor(
                    _ => Language.GetItem("msg45"),
                    EventType.Skipped),

                [ProcessResultType.SkipNoRelatedSource] = new MessageDescriptor(
                    _ => Language.GetItem("msg136"),
                    EventType.Skipped)
            };

        /// <summary>
        /// Static field initializers run before the static constructor body, so Messages is already
        /// filled when it is checked. An InvalidOperationException thrown here surfaces as a
        /// TypeInitializationException on the first access to this class.
        /// </summary>
        static ProcessResultMessages() =>
            EnsureAllTypesRegistered();

        /// <summary>
        /// Builds the text from the descriptor for result.Type, then passes it through
        /// GetWithVisibleListSeparator before returning it together with the descriptor's event
        /// type.
        /// </summary>
        public static (string Message, EventType EventType) Get(ExpressionProcessResult result)
        {
            // Set, SetToSource and SkipRepeatedSourceAssignment are never registered, so a result
            // of those types lands here and throws.
            if (!Messages.TryGetValue(result.Type, out MessageDescriptor descriptor))
                throw new ArgumentOutOfRangeException(nameof(result), result.Type, null);

            // Only the final text goes through GetWithVisibleListSeparator; the event type is
            // returned unchanged.
            var message = Expression.Core.Expression.Utils.GetWithVisibleListSeparator(descriptor.Message(result));
            return (message, descriptor.EventType);
        }

        /// <summary>
        /// An empty or "=" operator is a plain assignment check, so the template gets only the
        /// current value and the parameter name. Any other operator uses a four-argument template.
        /// For example, "&gt;" with current value 5, parameter "Width" and value 3 fills it with
        /// (5, "Width", "&gt;", 3).
        /// </summary>
        private static string CheckSuccessMessage(ExpressionProcessResult result)
        {
            if (IsAssignOperator(result.ConditionOperator))
                return string.Format(
                    Language.GetItem("msg36"),
                    result.CurrentParameterValue,
                    result.ParameterToSetName);

            // In this branch ConditionOperator is neither null, empty nor "=", so it is shown in
            // the message.
            return string.Format(
                Language.GetItem("msg42"),
                result.CurrentParameterValue,
                result.ParameterToSetName,
                result.ConditionOperator,
                result.ValueToSet);
        }

        /// <summary>
        /// Mirrors CheckSuccessMessage, but the assignment case also passes ValueToSet, so a failed
        /// "=" check can show the expected value next to the current one.
        /// </summary>
        private static string CheckFailedMessage(ExpressionProcessResult result)
        {
            // Treats null and empty the same as "=", as IsAssignOperator does.
            if (IsAssignOperator(result.ConditionOperator))
            {
                return string.Format(
                    Language.GetItem("msg37"),
                    result.CurrentParameterValue,
                    result.ParameterToSetName,
                    result.ValueToSet);
            }

            // Same argument order as the non-assignment success message, with a different template
            // key.
            return string.Format(
                Language.GetItem("msg43"),
                result.CurrentParameterValue,
                result.ParameterToSetName,
                result.ConditionOperator,
                result.ValueToSet);
        }

        /// <summary>Default operator '=' means: unconditional assignment / check, previous value is not compared</summary>
        private static bool IsAssignOperator(string conditionOperator) =>
            string.IsNullOrEmpty(conditionOperator) || conditionOperator == "=";

        /// <summary>Formats an already-resolved language value (not a key)</summary>
        public static string NotProcessed(string error) =>
            Utils.GetWithFirstLetterUpper(Language.GetItem("msg16") + " \"" + error + "\"");

        /// <summary>Resolves language key with positional args and returns the localized message</summary>
        private static string Format(string languageKey, params object[] args) =>
            Utils.GetWithFirstLetterUpper(string.Format(Language.GetItem(languageKey), args));

        /// <summary>Each <see cref="ProcessResultType"/> must be registered in <see cref="Messages"/> (otherwise message would be null)</summary>
        private static void EnsureAllTypesRegistered()
        {
            // Enum.GetValues returns every declared member, so adding a ProcessResultType without
            // a table entry stops the class from initializing.
            foreach (ProcessResultType value in Enum.GetValues(typeof(ProcessResultType)))
            {
                // These three types are skipped on purpose, and Get throws
                // ArgumentOutOfRangeException for them.
                if (value is ProcessResultType.Set or ProcessResultType.SetToSource or ProcessResultType.SkipRepeatedSourceAssignment)
                    continue;
                // Only the key's presence is checked; a registered entry with a null builder would
                // still pass.
                if (!Messages.ContainsKey(value))
                    throw new InvalidOperationException($"No message for {nameof(ProcessResultType)}.{value}");
            }
        }

        /// <summary>
        /// Immutable pair of message builder and event type, set once in the constructor.
        /// </summary>
        private sealed class MessageDescriptor
        {
            public MessageDescriptor(Func<ExpressionProcessResult, string> message, EventType eventType)
            {
                Message = message;
                EventType = eventType;
            }

            public Func<ExpressionProcessResult, string> Message { get; }

            public EventType EventType { get; }
        }
    }
}
