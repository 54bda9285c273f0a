/*
 * Value converter that turns a FolderOrderItem into its localized display text in a list, using
 * one resource key per member.
 */
namespace mideDor.UI.Windows;

using System;
using System.Globalization;
using System.Windows.Data;
using Enum;
using ModPlusAPI;

/// <summary>
/// Конвертер текста в списке
/// </summary>
public class FolderOrderItemNameConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value that is not a FolderOrderItem, null included, yields the text "ERROR".
        if (value is FolderOrderItem folderOrderItem)
        {
            // Enum values without a case also fall back to "ERROR".
            return folderOrderItem switch
            {
                FolderOrderItem.DocumentName => Language.GetItem("h163"),
                FolderOrderItem.Date => Language.GetItem("h164"),
                FolderOrderItem.ExportFormat => Language.GetItem("h165"),
                FolderOrderItem.GroupName => Language.GetItem("h166"),
                _ => "ERROR",
            };
        }

        return "ERROR";
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Converting back throws, so this converter only works one way.
        throw new NotImplementedException();
    }
}
