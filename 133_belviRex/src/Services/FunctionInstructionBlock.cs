/*
 * Data types for the formula help document. FunctionInstructionBlock groups a header paragraph
 * with its body paragraphs, plus the parsed signature, type name, header description and an
 * optional function key. FormulaFunctionKey is a value type that holds one of ExpressionFunction
 * or WriteBackFunction, so both kinds of function can share one dictionary key type.
 */
using System;
using System.Collections.Generic;
using Expression.Core.Enums;

namespace belviRex.Services
{
    /// <summary>
    /// Groups one named Type/Signature/prose block together with its example lines.
    /// </summary>
    public sealed class FunctionInstructionBlock
    {
        public FunctionInstructionBlock(
            InstructionParagraph header,
            IReadOnlyList<InstructionParagraph> body,
            string signature,
            string typeName,
            string headerDescription,
            FormulaFunctionKey? function)
        {
            Header = header;
            Body = body;
            Signature = signature;
            TypeName = typeName;
            HeaderDescription = headerDescription;
            Function = function;
        }

        public InstructionParagraph Header { get; }

        public IReadOnlyList<InstructionParagraph> Body { get; }

        public string Signature { get; }

        public string TypeName { get; }

        public string HeaderDescription { get; }

        /// <summary>
        /// Null when the block is not linked to a known function.
        /// </summary>
        public FormulaFunctionKey? Function { get; }
    }

    /// <summary>
    /// Strongly-typed reference to either an expression or a write-back function from
    /// the syntax-lite vocabulary. Exists only on the documentation side; evaluation
    /// continues to use the real enums.
    /// </summary>
    public readonly struct FormulaFunctionKey : IEquatable<FormulaFunctionKey>
    {
        public ExpressionFunction? Expression { get; }

        public WriteBackFunction? WriteBack { get; }

        /// <summary>
        /// Private, so keys come from the two factories, each of which sets exactly one side.
        /// default(FormulaFunctionKey) leaves both sides null.
        /// </summary>
        private FormulaFunctionKey(ExpressionFunction? expr, WriteBackFunction? wb)
        {
            Expression = expr;
            WriteBack = wb;
        }

        public static FormulaFunctionKey FromExpression(ExpressionFunction f) => new FormulaFunctionKey(f, null);

        public static FormulaFunctionKey FromWriteBack(WriteBackFunction f) => new FormulaFunctionKey(null, f);

        public bool IsWriteBack => WriteBack.HasValue;

        /// <summary>
        /// Nullable comparison treats null as equal only to null, so an expression key never equals
        /// a write-back key, even for the same numeric value.
        /// </summary>
        public bool Equals(FormulaFunctionKey other) =>
            Expression == other.Expression && WriteBack == other.WriteBack;

        public override bool Equals(object obj) => obj is FormulaFunctionKey o && Equals(o);

        /// <summary>
        /// Example: an expression whose int value is 2 hashes to 794 ^ 0 ^ 0 = 794, while a
        /// write-back with value 2 gives 0 ^ 2 ^ 1 = 3.
        /// </summary>
        public override int GetHashCode() =>
            ((int)Expression.GetValueOrDefault() * 397) ^ (int)WriteBack.GetValueOrDefault() ^ (IsWriteBack ? 1 : 0);

        public static bool operator ==(FormulaFunctionKey a, FormulaFunctionKey b) => a.Equals(b);

        public static bool operator !=(FormulaFunctionKey a, FormulaFunctionKey b) => !a.Equals(b);
    }
}
