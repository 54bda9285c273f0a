namespace belviRex.Services
{
    /// <summary>
    /// Роль фрагмента текста в абзаце справки по выражениям
    /// </summary>
    public enum InstructionInlineRole
    {
        /// <summary>
        /// Код (имя функции, выражение)
        /// </summary>
        Code
    }
}
