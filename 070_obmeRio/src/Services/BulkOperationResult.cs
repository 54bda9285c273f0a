using System.Collections.Generic;

namespace obmeRio.Services;

/// <summary>
/// Результат массовой операции.
/// Используется для формирования сводки пользователю.
/// </summary>
public class BulkOperationResult
{
    /// <summary>
    /// Counts and per-item error messages are filled in by the operation that runs; Errors keeps
    /// one message per key, so a repeated key replaces the earlier message.
    /// </summary>
    public int SuccessCount { get; set; }
    public int SkippedCount { get; set; }
    public int FailedCount { get; set; }
    public Dictionary<string, string> Errors { get; } = new();
}
