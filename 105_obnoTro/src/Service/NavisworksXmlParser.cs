using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using obnoTro.Model;
using obnoTro.Enum;
using ClashPoint = obnoTro.Model.ClashPoint;

namespace obnoTro.Service;

/// <summary>
/// Класс для парсинга XML-файлов Navisworks Clash Detective.
/// </summary>
public class NavisworksXmlParser
{
    /// <summary>
    /// Парсинг XML-файла Navisworks ClashReport и извлечение списка проверок на коллизии.
    /// </summary>
    /// <param name="xmlFilePath">Полный путь к файлу ClashReport.xml</param>
    /// <param name="clashTestsList">Список проверок на коллизии, полученных из отчета.</param>
    /// <returns>True - если парсинг выполнен успешно.</returns>
    public static bool TryParse(string xmlFilePath, out List<ClashTest> clashTestsList)
    {
        // The list is created before the try block, so the out parameter is always assigned; on
        // failure it may hold the tests parsed before the error.
        clashTestsList = new List<ClashTest>();

        // Any exception from loading or parsing, such as a missing file or malformed XML, is
        // swallowed and reported only as a false return.
        try
        {
            // Загружаем XML-документ
            var doc = XDocument.Load(xmlFilePath);

            // Находим все clashtest в документе
            var clashTestElements = doc.Descendants("clashtest");

            // Обработка каждого clashtest
            foreach (var clashTestElement in clashTestElements)
            {
                // Missing attributes become null rather than failing, because the string cast of a
                // null XAttribute yields null.
                var clashTest = new ClashTest
                {
                    Name = (string)clashTestElement.Attribute("name"),
                    TestType = (string)clashTestElement.Attribute("test_type"),
                    Status = (string)clashTestElement.Attribute("status")
                };

                // Получаем clashresults для текущего clashtest
                var clashResultsElement = clashTestElement.Element("clashresults");

                // Парсим clashresults и заполняем ClashResults
                clashTest.ClashResults = ParseClashResults(clashResultsElement);

                // Добавляем обработанный clashtest в список
                clashTestsList.Add(clashTest);
            }

            return true;
        }
        catch (Exception)
        {
            // The caller gets no exception details, only false.
            return false;
        }
    }

    /// <summary>
    /// Парсинг элементов clashresults и создание объектов ClashGroup и ClashResult.
    /// </summary>
    /// <param name="resultsElement">Элемент XML, содержащий clashresults.</param>
    /// <returns>Список объектов ClashNode, представляющих clashresults.</returns>
    private static List<ClashNode> ParseClashResults(XElement resultsElement)
    {
        var results = new List<ClashNode>();

        // A test or group without a clashresults element yields an empty list, not null.
        if (resultsElement == null)
            return results;

        // Children are walked in document order, so groups and single results keep their report
        // order in one mixed list.
        foreach (var element in resultsElement.Elements())
        {
            if (element.Name.LocalName == "clashgroup")
            {
                // Groups are parsed recursively through their own clashresults element, so nesting
                // depth follows the XML.
                var clashGroup = new ClashGroup
                {
                    Name = (string)element.Attribute("name"),
                    Guid = (string)element.Attribute("guid"),
                    Href = (string)element.Attribute("href"),
                    Status = ParseStatus(element.Attribute("status")),
                    ResultStatus = (string)element.Element("resultstatus"),
                    ClashPoint = ParsePoint(element.Element("clashpoint")),
                    GridLocation = (string)element.Element("gridlocation"),
                    ClashObjects = ParseObjects(element.Element("clashobjects"))
                };

                // Инициализируем StatusText для группы
                clashGroup.StatusText = GetStatusText(clashGroup.Status);

                // Парсим вложенные Clash Results для этой группы
                clashGroup.ClashResults = ParseClashResults(element.Element("clashresults")).ToArray();

                // Добавляем группу в результаты
                results.Add(clashGroup);
            }
            else if (element.Name.LocalName == "clashresult")
            {
                // The parentgroup element is read only for single results; groups do not carry it.
                var clashResult = new ClashResult
                {
                    Name = (string)element.Attribute("name"),
                    Guid = (string)element.Attribute("guid"),
                    Href = (string)element.Attribute("href"),
                    Status = ParseStatus(element.Attribute("status")),
                    ParentGroup = (string)element.Element("parentgroup"),
                    ResultStatus = (string)element.Element("resultstatus"),
                    ClashPoint = ParsePoint(element.Element("clashpoint")),
                    GridLocation = (string)element.Element("gridlocation"),
                    ClashObjects = ParseObjects(element.Element("clashobjects"))
                };

                // Инициализируем StatusText для результата
                clashResult.StatusText = GetStatusText(clashResult.Status);

                // Добавляем результат в список
                results.Add(clashResult);
            }
        }

        return results;
    }

    /// <summary>
    /// Конвертация строкового атрибута status в enum.
    /// </summary>
    private static Status ParseStatus(XAttribute statusValue)
    {
        // A missing status attribute and any unrecognized value, including different casing such
        // as "New", both fall back to Status.New.
        if (statusValue == null)
            return Status.New; // Значение по умолчанию

        return statusValue.Value switch
        {
            "new" => Status.New,
            "active" => Status.Active,
            "reviewed" => Status.Reviewed,
            "approved" => Status.Approved,
            "resolved" => Status.Resolved,
            _ => Status.New // Значение по умолчанию
        };
    }

    /// <summary>
    /// Локализация текста статуса.
    /// </summary>
    private static string GetStatusText(Status status)
    {
        // Keys h15 to h19 map one to one onto the five statuses; an unknown value shows the text
        // for New.
        return status switch
        {
            Status.New => ModPlusAPI.Language.GetItem("h15"), // Новый
            Status.Active => ModPlusAPI.Language.GetItem("h16"), // Активный
            Status.Reviewed => ModPlusAPI.Language.GetItem("h17"), // Просмотрен
            Status.Approved => ModPlusAPI.Language.GetItem("h18"), // Утвержден
            Status.Resolved => ModPlusAPI.Language.GetItem("h19"), // Устранен
            _ => ModPlusAPI.Language.GetItem("h15") // Значение по умолчанию
        };
    }

    /// <summary>
    /// Создание точки столкновения.
    /// </summary>
    private static ClashPoint? ParsePoint(XElement pointElement)
    {
        // A clash without a clashpoint or without pos3f has a null point, which callers must
        // handle.
        if (pointElement == null)
            return null;

        var positionElement = pointElement.Element("pos3f");

        if (positionElement == null)
            return null;

        // A missing coordinate becomes 0, so a partial pos3f still gives a point; a non-numeric
        // value throws and makes TryParse return false.
        return new ClashPoint
        {
            Pos3f = new Pos3f
            {
                X = (decimal?)positionElement.Attribute("x") ?? 0,
                Y = (decimal?)positionElement.Attribute("y") ?? 0,
                Z = (decimal?)positionElement.Attribute("z") ?? 0
            }
        };
    }

    /// <summary>
    /// Парсинг объектов.
    /// </summary>
    private static ClashObject[] ParseObjects(XElement objectsElement)
    {
        // Returns an empty array instead of null so callers can iterate without checks.
        if (objectsElement == null)
            return [];

        var items = new List<ClashObject>();
        // Для каждого clashobject в коллекции clashobjects
        foreach (var clashObjectElement in objectsElement.Elements("clashobject"))
        {
            var clashObject = new ClashObject();

            // Парсим smarttags
            var smartTagsElement = clashObjectElement.Element("smarttags");
            if (smartTagsElement != null)
            {
                // Tags with an empty or missing name are dropped; tags with an empty value are
                // kept.
                clashObject.SmartTags = smartTagsElement.Elements("smarttag").Select(tag => new SmartTag
                {
                    Name = (string)tag.Element("name"),
                    Value = (string)tag.Element("value")
                }).Where(st => !string.IsNullOrEmpty(st.Name)).ToArray();
            }
            else
            {
                clashObject.SmartTags = [];
            }

            // Парсим objectattribute
            var objectAttributeElement = clashObjectElement.Element("objectattribute");
            if (objectAttributeElement != null)
            {
                // ObjectAttribute is left unassigned when the element is absent.
                clashObject.ObjectAttribute = new ObjectAttribute
                {
                    Name = (string)objectAttributeElement.Element("name"),
                    Value = (string)objectAttributeElement.Element("value")
                };
            }

            items.Add(clashObject);
        }

        return items.ToArray();
    }

    /// <summary>
    /// Получение единиц измерения из атрибутов экспорта XML-отчета.
    /// </summary>
    /// <param name="xmlFilePath">Полный путь к файлу ClashReport.xml</param>
    /// <returns>
    /// Единицы измерения из атрибутов экспорта XML-отчета. Если атрибут не обнаружен - возвращается null
    /// </returns>
    public static string? GetExchangeUnits(string xmlFilePath)
    {
        if (string.IsNullOrEmpty(xmlFilePath))
            return null;

        // Unlike TryParse, load errors are not caught here and propagate to the caller.
        var doc = XDocument.Load(xmlFilePath);
        // Only the first exchange element counts; with none, the result is null.
        var results = doc.Descendants("exchange").FirstOrDefault();
        return (string?)results?.Attribute("units");
    }
 }
