/*
 * Wraps one WPF Block with its role. The Paragraph and Table views return null when the block is
 * of the other kind.
 */
using System.Windows.Documents;

namespace belviRex.Services
{
    /// <summary>
    /// Paragraph model produced by the Markdown-to-FlowDocument converter.
    /// </summary>
    public sealed class InstructionParagraph
    {
        public InstructionParagraph(Block block, InstructionParagraphRole role) =>
            (Block, Role) = (block, role);

        public Block Block { get; }

        public InstructionParagraphRole Role { get; }

        /// <summary>
        /// Internal setters allow the parser to link an owning block and an anchor after
        /// construction.
        /// </summary>
        public FunctionInstructionBlock OwnerBlock { get; internal set; }

        public Paragraph Paragraph => Block as Paragraph;

        public Table Table => Block as Table;

        public bool IsTable => Block is Table;

        public string Anchor { get; internal set; }
    }
}
