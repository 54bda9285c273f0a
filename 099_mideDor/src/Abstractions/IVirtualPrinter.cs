using System;
using System.Collections.Generic;
using mideDor.Model;
using mideDor.Services.Export;

namespace mideDor.Abstractions
{
    /// <summary>
    /// Виртуальный принтер
    /// </summary>
    public interface IVirtualPrinter
    {
        /// <summary>
        /// Имя принтера
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Установить начальные настройки
        /// </summary>
        void SetInitialSettings();

        /// <summary>
        /// Установить ориентацию
        /// </summary>
        /// <param name="type">Ориентация</param>
        void SetOrientation(Enum.OrientationType type);

        /// <summary>
        /// Установить папку и файл вывода
        /// </summary>
        /// <param name="folderPath">Путь к папке</param>
        /// <param name="filePath">Путь к файлу</param>
        void SetFolder(string folderPath, string filePath);

        /// <summary>
        /// Восстановить настройки
        /// </summary>
        void RestoreSettings();

        /// <summary>
        /// Диагностическая информация
        /// </summary>
        string GetDiagnosticInfo();

        /// <summary>
        /// Действия перед печатью
        /// </summary>
        List<Action<PrintTask, SheetRowItem>> PreActions { get; }

        /// <summary>
        /// Действия после печати
        /// </summary>
        List<Action<PrintTask, SheetRowItem>> PostActions { get; }
    }
}

// ReSharper disable CheckNamespace
namespace mideDor.Enum
{
    /// <summary>
    /// Тип цвета печати
    /// </summary>
    public enum ColorType
    {
        /// <summary>
        /// Цветной
        /// </summary>
        Color,

        /// <summary>
        /// Монохромный
        /// </summary>
        Monochrome,

        /// <summary>
        /// Градации серого
        /// </summary>
        GrayScale,

        /// <summary>
        /// Монохромный с исключением
        /// </summary>
        MonochromeWithExcludes,

        /// <summary>
        /// Монохромный (черный/белый) с исключением - для ACAD XPS
        /// </summary>
        BlackWhiteWithExcludes,

        /// <summary>
        /// В соответствии с настройками принтера
        /// </summary>
        BySettings
    }

    /// <summary>
    /// Объекты для проверки листов
    /// </summary>
    public enum CheckSheetsScope
    {
        /// <summary>
        /// Текущий документ
        /// </summary>
        CurrentDocument,
        
        /// <summary>
        /// Все документы
        /// </summary>
        AllDocuments
    }

    /// <summary>
    /// Тип добавления даты к файлу
    /// </summary>
    public enum DateTimeFolderType
    {
        /// <summary>
        /// All
        /// </summary>
        DateAndTime,

        /// <summary>
        /// Date
        /// </summary>
        Date,

        /// <summary>
        /// Time
        /// </summary>
        Time,

        /// <summary>
        /// All reverse
        /// </summary>
        DateReverseAndTime,

        /// <summary>
        /// Date reverse
        /// </summary>
        DateReverse
    }

    public enum DwfImageQuality
    {
        Low = 1,
        Medium = 2,
        High = 3
    }

    /// <summary>
    /// Иерархия документов - порядок уровней сортировки экспортируемых файлов
    /// </summary>
    public enum FolderOrderItem
    {
        DocumentName,
        Date,
        ExportFormat,
        GroupName
    }

    /// <summary>
    /// Тип линий перекрытия
    /// </summary>
    public enum HiddenLine
    {
        Vector,
        Raster
    }
}
