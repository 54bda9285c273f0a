/*
 * Holds the read model of a parsed instruction document built on WPF flow content.
 * InstructionDocument holds the FlowDocument, its paragraphs, its function blocks and two lookups:
 * blocks by FormulaFunctionKey and paragraphs by anchor string. Each InstructionParagraph wraps
 * one WPF Block with a role. It can point back to its owning FunctionInstructionBlock and carry an
 * anchor, both set from inside the assembly after construction. FormulaFunctionKey lets expression
 * functions and write-back functions share one dictionary key type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Expression.Core.Enums;

namespace belviRex.Services
{
    public sealed class InstructionParagraph
    {
        public InstructionParagraph(System.Windows.Documents.Block block, InstructionParagraphRole role)
        {
            Block = block;
            Role = role;
        }

        public System.Windows.Documents.Block Block { get; }

        public InstructionParagraphRole Role { get; }

        /// <summary>
        /// Null until assembly code assigns it. It can't be a constructor argument, because
        /// FunctionInstructionBlock takes its paragraphs when it is built, so the paragraph must
        /// exist first.
        /// </summary>
        public FunctionInstructionBlock OwnerBlock { get; internal set; }

        public string Anchor { get; internal set; }

        /// <summary>
        /// These are typed views of Block, and each is null when Block is any other Block subtype.
        /// </summary>
        public System.Windows.Documents.Paragraph Paragraph => Block as System.Windows.Documents.Paragraph;

        public System.Windows.Documents.Table Table => Block as System.Windows.Documents.Table;

        public bool IsTable => Block is System.Windows.Documents.Table;
    }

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

        public FormulaFunctionKey? Function { get; }
    }

    /// <summary>
    /// A key built through the two factories has exactly one of Expression and WriteBack set, while
    /// default(FormulaFunctionKey) has neither.
    /// </summary>
    public readonly struct FormulaFunctionKey : IEquatable<FormulaFunctionKey>
    {
        public ExpressionFunction? Expression { get; }

        public WriteBackFunction? WriteBack { get; }

        private FormulaFunctionKey(ExpressionFunction? expr, WriteBackFunction? wb)
        {
            Expression = expr;
            WriteBack = wb;
        }

        public static FormulaFunctionKey FromExpression(ExpressionFunction f) => new FormulaFunctionKey(f, null);

        public static FormulaFunctionKey FromWriteBack(WriteBackFunction f) => new FormulaFunctionKey(null, f);

        public bool IsWriteBack => WriteBack.HasValue;

        /// <summary>
        /// Equality on nullable enums compares HasValue as well as the value. An expression key
        /// therefore never equals a write-back key, even when both enums hold the same underlying
        /// number.
        /// </summary>
        public bool Equals(FormulaFunctionKey other) =>
            Expression == other.Expression && WriteBack == other.WriteBack;

        public override bool Equals(object obj) => obj is FormulaFunctionKey other && Equals(other);

        /// <summary>
        /// A missing half hashes as the enum default, and the IsWriteBack bit further separates the
        /// two kinds. For example, FromExpression with underlying value 1 gives 1*397 ^ 0 ^ 0 =
        /// 397, while FromWriteBack with value 1 gives 0 ^ 1 ^ 1 = 0.
        /// </summary>
        public override int GetHashCode() => ((int)(Expression ?? default) * 397) ^ (int)(WriteBack ?? default) ^
                                             (IsWriteBack ? 1 : 0);

        public static bool operator ==(FormulaFunctionKey a, FormulaFunctionKey b) => a.Equals(b);

        public static bool operator !=(FormulaFunctionKey a, FormulaFunctionKey b) => !a.Equals(b);
    }

    public sealed class InstructionDocument
    {
        /// <summary>
        /// A shared fallback with an empty FlowDocument and empty collections, so every lookup on
        /// it returns null.
        /// </summary>
        public static readonly InstructionDocument Empty = new InstructionDocument(
            new System.Windows.Documents.FlowDocument(),
            Array.Empty<InstructionParagraph>(),
            Array.Empty<FunctionInstructionBlock>(),
            new Dictionary<FormulaFunctionKey, FunctionInstructionBlock>(),
            new Dictionary<string, InstructionParagraph>());

        public InstructionDocument(
            System.Windows.Documents.FlowDocument document,
            IReadOnlyList<InstructionParagraph> paragraphs,
            IReadOnlyList<FunctionInstructionBlock> blocks,
            IReadOnlyDictionary<FormulaFunctionKey, FunctionInstructionBlock> blocksByFunction,
            IReadOnlyDictionary<string, InstructionParagraph> anchorTargets)
        {
            Document = document;
            Paragraphs = paragraphs;
            Blocks = blocks;
            BlocksByFunction = blocksByFunction;
            AnchorTargets = anchorTargets;
        }

        public System.Windows.Documents.FlowDocument Document { get; }

        public IReadOnlyList<InstructionParagraph> Paragraphs { get; }

        public IReadOnlyList<FunctionInstructionBlock> Blocks { get; }

        public IReadOnlyDictionary<FormulaFunctionKey, FunctionInstructionBlock> BlocksByFunction { get; }

        public IReadOnlyDictionary<string, InstructionParagraph> AnchorTargets { get; }

        public InstructionParagraph TryGetAnchorTarget(string anchor)
        {
            // Null or empty anchors return null before the lookup, which a Dictionary would reject
            // with an exception for a null key.
            if (string.IsNullOrEmpty(anchor)) return null;
            return AnchorTargets.TryGetValue(anchor, out var p) ? p : null;
        }

        public FunctionInstructionBlock TryGetBlock(FormulaFunctionKey function)
        {
            return BlocksByFunction.TryGetValue(function, out var b) ? b : null;
        }

        /// <summary>
        /// These overloads wrap the enum in the matching key kind, so a lookup by
        /// ExpressionFunction never finds a write-back block.
        /// </summary>
        public FunctionInstructionBlock TryGetBlock(ExpressionFunction function)
            => TryGetBlock(FormulaFunctionKey.FromExpression(function));

        public FunctionInstructionBlock TryGetBlock(WriteBackFunction function)
            => TryGetBlock(FormulaFunctionKey.FromWriteBack(function));
    }
}
