/*
 * Maps each ProcessResultType to a descriptor that pairs a localized message builder with an
 * EventType, so that a processing result can become one report line. A builder runs only when Get
 * is called, and it reads just the ExpressionProcessResult fields its text needs. Most builders go
 * through Format, which fills a Language item and upper-cases the first letter. The static
 * constructor checks that each enum value except Set, SetToSource and SkipRepeatedSourceAssignment
 * has a descriptor, so an enum member added without a message makes the class fail on first use.
 */
using System;
using System.Collections.Generic;
using Expression.Core.Expression;
using belviRex.Enums;
using belviRex.Models;
using belviRex.Models.Report;
using ModPlusAPI;

namespace belviRex.Services
{
    internal static class ProcessResultMessages
    {
        /// <summary>
        /// Keys are Language item ids that are resolved when a message is built, not when the
        /// dictionary is built, so the language in effect at that moment is the one used.
        /// </summary>
        private static readonly IReadOnlyDictionary<ProcessResultType, MessageDescriptor> Messages =
            new Dictionary<ProcessResultType, MessageDescriptor>
            {
                [ProcessResultType.SkipSameValue] = new(
                    r => Format("msg14", r.ParameterToSetName),
                    EventType.Skipped),
                [ProcessResultType.Exception] = new(
                    r => NotProcessed(r.ExceptionMessage),
                    EventType.Failed),
                [ProcessResultType.InvalidExpression] = new(
                    r => Format("err32", r.ExceptionMessage),
                    EventType.Failed),
                [ProcessResultType.TargetParameterNotFound] = new(
                    r => Format("err33", r.ParameterToSetName),
                    EventType.Failed),
                [ProcessResultType.SkipEmptyByFormulaOption] = new(
                    _ => Utils.GetWithFirstLetterUpper(Language.GetItem("err42")),
                    EventType.Skipped),
                [ProcessResultType.RevitNotSet] = new(
                    r => Language.GetItem("err34") + " \"" + r.ParameterToSetName + "\"",
                    EventType.Failed),
                [ProcessResultType.InsulationNotFound] = new(
                    r => string.Format(Language.GetItem("err63"), r.ValueToSet),
                    EventType.Failed),
                [ProcessResultType.ReferenceNotFound] = new(
                    r => Format("err36", r.ValueToSet, r.ParameterToSetName),
                    EventType.Failed),
                [ProcessResultType.ReadOnlyParameter] = new(
                    r => Format("err37", r.ParameterToSetName),
                    EventType.Failed),
                [ProcessResultType.ValueNotInteger] = new(
                    r => Format("err38", r.ParameterToSetName, r.ValueToSet),
                    EventType.Failed),
                [ProcessResultType.UndefinedParameterType] = new(
                    r => Format("err41", r.ParameterToSetName),
                    EventType.Failed),
                [ProcessResultType.NotFoundValidType] = new(
                    r => Format("err43", r.ValueToSet),
                    EventType.Failed),
                [ProcessResultType.TypeWithSameNameExists] = new(
                    r => Format("err44", r.ValueToSet),
                    EventType.Failed),
                [ProcessResultType.WorksetNotFound] = new MessageDescriptor(
                    r => Format("err57", r.ValueToSet),
                    EventType.Failed),
                [ProcessResultType.NoAssignmentData] = new(
                    _ => Language.GetItem("err66"),
                    EventType.Failed),
                [ProcessResultType.UnableSetToSourceFromLink] = new(
                    _ => Language.GetItem("err69"),
                    EventType.Failed),
                [ProcessResultType.EditedByOtherUser] = new(
                    r => string.Format(Language.GetItem("err70"), r.ParameterToSetName),
                    EventType.Skipped),
                [ProcessResultType.UnableSetToElementFromLink] = new(
                    _ => Language.GetItem("err72"),
                    EventType.Failed),
                [ProcessResultType.CheckSuccess] = new(CheckSuccessMessage, EventType.Success),
                [ProcessResultType.CheckFailed] = new(CheckFailedMessage, EventType.Failed),
                [ProcessResultType.SkipElement] = new(
                    _ => Language.GetItem("msg38"),
                    EventType.Skipped),
                [ProcessResultType.SkipCheckOnlyExpression] = new(
                    _ => Language.GetItem("msg41"),
                    EventType.Skipped),
                [ProcessResultType.SkipEmptyGroupKey] = new(
                    _ => Language.GetItem("msg44"),
                    EventType.Skipped),
                [ProcessResultType.SourceParameterNotFound] = new(
                    r => Format("err33", r.ParameterToSetName),
                    EventType.Failed),
                [ProcessResultType.SkipNoMatchedSource] = new(
                    _ => Language.GetItem("msg45"),
                    EventType.Skipped),
                [ProcessResultType.SkipNoRelatedSource] = new(
                    _ => Language.GetItem("msg136"),
                    EventType.Skipped),
                [ProcessResultType.EmptyReferenceNotAllowed] = new(
                    r => Format("err135", r.ParameterToSetName),
                    EventType.Failed),
                [ProcessResultType.AmbiguousFamilyType] = new(
                    r => Format("err136", r.ValueToSet, r.ParameterToSetName),
                    EventType.Failed)
            };

        /// <summary>
        /// Runs once before the class is first used; a missing entry throws
        /// InvalidOperationException, and the runtime then raises TypeInitializationException on
        /// every later use of the class.
        /// </summary>
        static ProcessResultMessages()
        {
            foreach (ProcessResultType t in Enum.GetValues(typeof(ProcessResultType)))
            {
                // These three types are excluded from the check and have no descriptor, so passing
                // one of them to Get throws ArgumentOutOfRangeException.
                switch (t)
                {
                    case ProcessResultType.Set:
                    case ProcessResultType.SetToSource:
                    case ProcessResultType.SkipRepeatedSourceAssignment:
                        continue;
                }

                if (!Messages.ContainsKey(t))
                    throw new InvalidOperationException($"No message for {nameof(ProcessResultType)}.{t}");
            }
        }

        /// <summary>
        /// Looks up the descriptor for result.Type, runs its builder, and returns the text together
        /// with the EventType that tells the report whether the element succeeded, failed or was
        /// skipped.
        /// </summary>
        public static (string Message, EventType EventType) Get(ExpressionProcessResult result)
        {
            // Reached for the three types the static constructor excludes, or for a number cast to
            // ProcessResultType that is not a declared member.
            if (!Messages.TryGetValue(result.Type, out MessageDescriptor descriptor))
                throw new ArgumentOutOfRangeException(nameof(result), result.Type, null);

            // GetWithVisibleListSeparator is applied after every builder, including the check
            // builders, which do not apply first-letter casing.
            string message = descriptor.Message(result).GetWithVisibleListSeparator();
            return (message, descriptor.EventType);
        }

        /// <summary>
        /// A null, empty or "=" operator counts as plain assignment and uses msg36 with the current
        /// value and parameter name; any other operator, for example "&gt;", uses msg42 with
        /// current value, parameter, operator and expected value as arguments 0 to 3.
        /// </summary>
        private static string CheckSuccessMessage(ExpressionProcessResult result)
        {
            if (IsAssignOperator(result.ConditionOperator))
                return string.Format(Language.GetItem("msg36"), result.CurrentParameterValue,
                    result.ParameterToSetName);

            return string.Format(
                Language.GetItem("msg42"), result.CurrentParameterValue, result.ParameterToSetName,
                result.ConditionOperator, result.ValueToSet);
        }

        /// <summary>
        /// Mirrors CheckSuccessMessage: for assignment it uses msg37 with current value, parameter
        /// and expected value, and for other operators msg43 with the same four arguments that
        /// msg42 gets.
        /// </summary>
        private static string CheckFailedMessage(ExpressionProcessResult result)
        {
            if (IsAssignOperator(result.ConditionOperator))
            {
                return string.Format(
                    Language.GetItem("msg37"),
                    result.CurrentParameterValue, result.ParameterToSetName, result.ValueToSet);
            }

            return string.Format(
                Language.GetItem("msg43"), result.CurrentParameterValue, result.ParameterToSetName,
                result.ConditionOperator, result.ValueToSet);
        }

        private static bool IsAssignOperator(string conditionOperator) =>
            string.IsNullOrEmpty(conditionOperator) || conditionOperator == "=";

        /// <summary>
        /// Public so that other code can produce the same "not processed" wording; the error is
        /// placed in double quotes after the msg16 text, and the whole string gets an upper-case
        /// first letter.
        /// </summary>
        public static string NotProcessed(string error) =>
            (Language.GetItem("msg16") + " \"" + error + "\"").GetWithFirstLetterUpper();

        /// <summary>
        /// Arguments are positional, so their order in each dictionary entry must match the item's
        /// placeholders; for example, err36 gets ValueToSet as {0} and ParameterToSetName as {1}.
        /// </summary>
        private static string Format(string languageKey, params object[] args) =>
            string.Format(Language.GetItem(languageKey), args).GetWithFirstLetterUpper();

        /// <summary>
        /// Immutable pair of a message builder and the EventType reported with it; instances exist
        /// only inside the Messages dictionary.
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
