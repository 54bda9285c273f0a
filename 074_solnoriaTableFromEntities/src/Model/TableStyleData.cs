namespace solnoriaTableFromEntities.Model;

using System.Xml.Serialization;
using Teigha.DatabaseServices;

/// <summary>
/// Данные о стиле таблицы
/// </summary>
public class TableStyleData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TableStyleData"/> class.
    /// Конструктор по умолчанию (не удалять - нужен для сериализатора)
    /// </summary>
    public TableStyleData()
    {
        // Empty defaults keep deserialized instances non-null; the Id is not serialized and has to
        // be looked up again by Name.
        Name = string.Empty;
        Id = ObjectId.Null;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TableStyleData"/> class.
    /// Конструктор класса
    /// </summary>
    /// <param name="name">Имя стиля таблицы</param>
    /// <param name="id">Идентификатор стиля таблицы</param>
    public TableStyleData(string name, ObjectId id)
    {
        Name = name;
        Id = id;
    }

    /// <summary>
    /// Наименование стиля таблицы
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// ObjectId is valid only within an open drawing session, so it is left out of the XML.
    /// </summary>
    [XmlIgnore]
    /// <summary>
    /// Идентификатор стиля таблицы
    /// </summary>
    public ObjectId Id { get; set; }
}
