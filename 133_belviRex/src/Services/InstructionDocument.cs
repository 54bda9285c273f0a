/*
 * The parsed help document: the WPF FlowDocument together with its paragraphs, its function
 * blocks, and lookups by function key and by anchor name. The TryGet methods return null when
 * nothing matches. Empty is one shared instance with empty collections, returned when no Markdown
 * is available.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using Expression.Core.Enums;

namespace belviRex.Services
{
    /// <summary>
    /// Built WPF instruction flow document with typed metadata.
    /// </summary>
    public sealed class InstructionDocument
    {
        public InstructionDocument(
            FlowDocument document,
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

        public FlowDocument Document { get; }

        public IReadOnlyList<InstructionParagraph> Paragraphs { get; }

        public IReadOnlyList<FunctionInstructionBlock> Blocks { get; }

        public IReadOnlyDictionary<FormulaFunctionKey, FunctionInstructionBlock> BlocksByFunction { get; }

        public IReadOnlyDictionary<string, InstructionParagraph> AnchorTargets { get; }

        public static readonly InstructionDocument Empty = new InstructionDocument(
            new FlowDocument(),
            Array.Empty<InstructionParagraph>(),
            Array.Empty<FunctionInstructionBlock>(),
            new Dictionary<FormulaFunctionKey, FunctionInstructionBlock>(),
            new Dictionary<string, InstructionParagraph>());

        public InstructionParagraph TryGetAnchorTarget(string anchor)
            => !string.IsNullOrEmpty(anchor) && AnchorTargets.TryGetValue(anchor, out var target) ? target : null;

        public FunctionInstructionBlock TryGetBlock(FormulaFunctionKey function)
            => BlocksByFunction.TryGetValue(function, out var block) ? block : null;

        /// <summary>
        /// Wraps the enum in an expression key, so it never finds a write-back block with the same
        /// numeric value.
        /// </summary>
        public FunctionInstructionBlock TryGetBlock(ExpressionFunction function)
            => TryGetBlock(FormulaFunctionKey.FromExpression(function));

        /// <summary>
        /// Wraps the enum in a write-back key to look up the block.
        /// </summary>
        public FunctionInstructionBlock TryGetBlock(WriteBackFunction function)
            => TryGetBlock(FormulaFunctionKey.FromWriteBack(function));
    }
}
