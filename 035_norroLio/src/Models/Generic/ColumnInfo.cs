namespace norroLio.Models.Generic;

/// <summary>
/// Информация о колонке
/// </summary>
/// <param name="Header">Заголовок</param>
public record ColumnInfo(string Header, int DocId);
