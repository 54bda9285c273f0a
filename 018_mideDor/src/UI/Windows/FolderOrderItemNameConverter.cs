  /*
   * Turns a FolderOrderItem value into display text for a one-way binding. Each of the four named
   * members maps to its own localized string from Language.GetItem; for example,
   * FolderOrderItem.Date shows the item under key h164. Any other value, including null or
   * something that is not this enum, yields the literal "ERROR".
   */
  using System;
  using System.Globalization;
  using System.Windows.Data;
  using ModPlusAPI;
  using mideDor.Enum;

  namespace mideDor.UI.Windows
  {
      /// <summary>
      /// Конвертер перечисления <see cref="FolderOrderItem"/> в строковое представление для отображения в окне
      /// </summary>
      public class FolderOrderItemNameConverter : IValueConverter
      {
          /// <inheritdoc />
          public object Convert(
              object value,
              Type targetType,
              object parameter,
              CultureInfo culture)
          {
              return value is FolderOrderItem folderOrderItem
                  ? folderOrderItem switch
                  {
                      FolderOrderItem.DocumentName => Language.GetItem("h163"),
                      FolderOrderItem.Date => Language.GetItem("h164"),
                      FolderOrderItem.ExportFormat => Language.GetItem("h165"),
                      FolderOrderItem.GroupName => Language.GetItem("h166"),
                      _ => "ERROR",
                  }
                  : "ERROR";
          }

          /// <inheritdoc />
          public object ConvertBack(
              object value,
              Type targetType,
              object parameter,
              CultureInfo culture)
          {
              // Text cannot be converted back to an enum value, so bindings that use this
              // converter must not write back to their source.
              throw new NotSupportedException();
          }
      }
  }
