/*
 * Builds the list of text styles for a standard and saves the user-added ones to the storage XML
 * file. The list starts with the text style of each dimension style. Styles named in the file's
 * TextStyles element are then added unless the list already has that name. Saving rewrites that
 * element from the deletable items only, using the same TextStyleItem shape that loading reads,
 * and stores the Selected flag of an item named MpTextStyle in the user config. Errors are shown
 * in an exception box rather than thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ModPlusAPI.Windows;
using peldeNia.Models;
using peldeNia.Services;

namespace peldeNia.Standards
{
    /// <summary>
    /// Функции текстовых стилей
    /// </summary>
    public static class TextStyleFunctions
    {
        /// <summary>
        /// Получение списка текстовых стилей на основе размерных
        /// </summary>
        public static List<TextStyleItem> GetListOfTextStyles(List<DimStyleItem> dimStyles)
        {
            try
            {
                var textStyles = new List<TextStyleItem>();
                foreach (var s in dimStyles)
                {
                    // The MpDimStyle entry is fixed and non-deletable, and it is added without the
                    // duplicate-name check that other entries get.
                    if (s.Name.Equals("MpDimStyle"))
                    {
                        var textStyleItem = new TextStyleItem
                        {
                            TextStyle = s.TextStyle,
                            CanDelete = false,
                            IsMPStandard = true,
                            IsLink = true,
                            Selected = s.Selected
                        };
                        textStyles.Add(textStyleItem);
                    }
                    else
                    {
                        var dimLinkedTextStyle = new TextStyleItem
                        {
                            TextStyle = s.TextStyle,
                            CanDelete = true,
                            IsMPStandard = false,
                            IsLink = true,
                            Selected = s.Selected
                        };
                        // Only the first item for each name is kept. If two dimension styles share
                        // a text style, the earlier one's Selected value wins.
                        if (!textStyles.Any(x => x.Name.Equals(dimLinkedTextStyle.Name)))
                            textStyles.Add(dimLinkedTextStyle);
                    }
                }

                // File entries come after the dimension-linked ones and skip names already
                // present, so a dimension-linked entry takes precedence over a stored entry with
                // the same name.
                LoadTextStylesFromSettingsFile(textStyles);
                return textStyles;
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
                // On any failure the caller gets null rather than a partial list.
                return null;
            }
        }

        /// <summary>
        /// Загрузка из файла настроек списка доп. текстовых стилей
        /// </summary>
        private static void LoadTextStylesFromSettingsFile(ICollection<TextStyleItem> textStyles)
        {
            try
            {
                var standardsXml = XElement.Load(StandardsFunctions.StorageFileName);
                var xTextStyles = standardsXml.Element("TextStyles");
                // With no TextStyles element, the list stays as built from the dimension styles.
                if (xTextStyles is null) return;
                foreach (var textStyleItem in GeTextStyleItemsFromXElement(xTextStyles))
                {
                    if (!textStyles.Any(x => x.Name.Equals(textStyleItem.Name)))
                        textStyles.Add(textStyleItem);
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        #region Save as xml

        /// <summary>
        /// Сохранение списка текстовых стилей
        /// </summary>
        public static void SaveTextStylesToStorageFile(List<TextStyleItem> textStyles)
        {
            try
            {
                // Selected is stored as the string that bool.ToString produces, True or False.
                var mpTextStyle = textStyles.FirstOrDefault(s => s.Name == "MpTextStyle");
                if (mpTextStyle is not null)
                    ModPlusAPI.UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "mpTextStyle", mpTextStyle.Selected.ToString(), true);

                var standardsXml = XElement.Load(StandardsFunctions.StorageFileName);
                var xTextStyles = standardsXml.Element("TextStyles");
                if (xTextStyles is not null)
                {
                    // RemoveAll drops all existing children and attributes, so the saved list
                    // replaces the stored one instead of merging with it.
                    xTextStyles.RemoveAll();
                }
                else
                {
                    xTextStyles = new XElement("TextStyles");
                    standardsXml.Add(xTextStyles);
                }

                GetTextStyleListXElements(textStyles).ToList().ForEach(xTextStyles.Add);
                standardsXml.Save(StandardsFunctions.StorageFileName);
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Получение списка элементов XElement текстовых стилей
        /// </summary>
        public static IEnumerable<XElement> GetTextStyleListXElements(List<TextStyleItem> textStyles)
        {
            foreach (var textStyleItem in textStyles)
            {
                // Non-deletable items such as the MpDimStyle entry are never written. They are
                // rebuilt from the dimension styles on each load.
                if (!textStyleItem.CanDelete) continue;
                var textStyleItemXml = new XElement("TextStyleItem");
                textStyleItemXml.SetAttributeValue("Name", textStyleItem.Name);
                textStyleItemXml.SetAttributeValue("Selected", textStyleItem.Selected);
                // On load, the text style is read back from a TextStyleTableRecord child of each
                // TextStyleItem element.
                textStyleItemXml.Add(TextServise.ToXml(textStyleItem.TextStyle));
                yield return textStyleItemXml;
            }
        }

        /// <summary>
        /// Получение списка доп. стилей из файла настроек
        /// </summary>
        public static IEnumerable<TextStyleItem> GeTextStyleItemsFromXElement(XElement xTextStyles)
        {
            foreach (var textStyleItemXml in xTextStyles.Elements("TextStyleItem"))
            {
                // Every item read from the file is deletable. IsMPStandard and IsLink are not set
                // here, and the Name attribute written on save is not read back.
                var textStyleItem = new TextStyleItem
                {
                    TextStyle = TextServise.GetTextStyleData(textStyleItemXml.Element("TextStyleTableRecord")),
                    CanDelete = true,
                    Selected = bool.TryParse(textStyleItemXml.Attribute("Selected")?.Value, out var b) && b
                };
                yield return textStyleItem;
            }
        }

        #endregion
    }
}
