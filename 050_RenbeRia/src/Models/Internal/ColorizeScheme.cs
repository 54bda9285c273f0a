using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace RenbeRia.Models.Internal
{
    /// <summary>
    /// Цветовая схема вкладок документов: список цветов, которые получают документы по порядку или по маскам
    /// </summary>
    public class ColorizeScheme
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorizeScheme"/> class.
        /// </summary>
        /// <param name="name">Имя схемы</param>
        /// <param name="isEnabledToModify">Схема пользователя (можно менять)</param>
        public ColorizeScheme(string name, bool isEnabledToModify)
        {
            Name = name;
            IsEnabledToModify = isEnabledToModify;
            ColorRules.CollectionChanged += (_, args) =>
            {
                if (args.NewItems != null)
                {
                    foreach (ColorRule rule in args.NewItems)
                        rule.PropertyChanged += RuleOnPropertyChanged;
                }

                ColorChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Цвет схемы изменен, добавлен или удален
        /// </summary>
        public event EventHandler ColorChanged;

        /// <summary>
        /// Имя схемы
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Схема пользователя (можно менять и удалять)
        /// </summary>
        public bool IsEnabledToModify { get; }

        /// <summary>
        /// Цвета схемы
        /// </summary>
        public ObservableCollection<ColorRule> ColorRules { get; } = new ObservableCollection<ColorRule>();

        /// <summary>
        /// Добавить цвет
        /// </summary>
        /// <param name="color">Цвет фона "#RRGGBB"</param>
        /// <param name="textColor">Цвет текста "#RRGGBB"</param>
        public void AddColor(string color, string textColor)
        {
            ColorRules.Add(new ColorRule(
                (Color)ColorConverter.ConvertFromString(color),
                (Color)ColorConverter.ConvertFromString(textColor)));
        }

        /// <summary>
        /// Добавить цвета фона с одним цветом текста
        /// </summary>
        /// <param name="colors">Цвета фона</param>
        /// <param name="textColor">Цвет текста</param>
        public void AddColors(IEnumerable<string> colors, string textColor)
        {
            foreach (var color in colors)
                AddColor(color, textColor);
        }

        /// <summary>
        /// Кисть фона цвета с номером или null, если цвета нет
        /// </summary>
        /// <param name="index">Номер цвета</param>
        public Brush GetBrush(int index) => index >= 0 && index < ColorRules.Count ? ColorRules[index].Brush : null;

        /// <summary>
        /// Кисть текста цвета с номером или null, если цвета нет
        /// </summary>
        /// <param name="index">Номер цвета</param>
        public Brush GetTextBrush(int index) => index >= 0 && index < ColorRules.Count ? ColorRules[index].TextBrush : null;

        /// <summary>
        /// Найти цвет, маска имени документа которого подходит к заголовку документа
        /// </summary>
        /// <param name="title">Заголовок документа</param>
        /// <param name="isFamily">Документ семейства (маски семейств)</param>
        /// <param name="colorRule">Найденный цвет</param>
        public bool IsValidDocumentTitle(string title, bool isFamily, out ColorRule colorRule)
        {
            colorRule = ColorRules.FirstOrDefault(r =>
                ColorRule.IsMatchMask(title, isFamily ? r.FamilyDocumentNameMask : r.DocumentNameMask));
            return colorRule != null;
        }

        /// <summary>
        /// Найти цвет, маска имени вида которого подходит к подсказке вкладки вида
        /// </summary>
        /// <param name="toolTip">Подсказка вкладки ("документ - вид")</param>
        /// <param name="isFamily">Документ семейства (маски семейств)</param>
        /// <param name="colorRule">Найденный цвет</param>
        public bool IsValidViewTabToolTip(string toolTip, bool isFamily, out ColorRule colorRule)
        {
            colorRule = ColorRules.FirstOrDefault(r =>
                ColorRule.IsMatchMask(toolTip, isFamily ? r.FamilyViewNameMask : r.ViewNameMask));
            return colorRule != null;
        }

        private void RuleOnPropertyChanged(object sender, PropertyChangedEventArgs e) => ColorChanged?.Invoke(this, EventArgs.Empty);
    }
}
