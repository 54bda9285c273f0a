using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Reinforcement.Common.Models.SaveDataObjects;

namespace Reinforcement.Common.Models.WorkRebarsPosition
{
    /// <summary>
    /// Интерфейс для классов, отвечающих за положение рабочих стержней в поперечном сечении
    /// </summary>
    public interface IWorkRebarsPosition
    {
        /// <summary>
        /// Событие, сообщающее о завершении обновления информации в <see cref="WorkRebarsPosition"/>
        /// </summary>
        event EventHandler Recalculated;

        /// <summary>
        /// Расположение рабочих стержней корректно
        /// </summary>
        bool IsValid { get; set;  }

        /// <summary>
        /// Можно редактировать междурядные интервалы и междурядные просветы вручную
        /// </summary>
        bool CanEditSpaces { get; set;  }

        /// <summary>
        /// Есть работы стержни - Можно редактировать междурядные интервалы и междурядные просветы вручную
        /// </summary>
        bool IsEnableEditSpaces { get; set; }

        /// <summary>
        /// Информация о рабочих стержнях
        /// </summary>
        List<WorkRebarData> RebarsData { get; }

        /// <summary>
        /// Количество - Ширина
        /// </summary>
        int WidthRebarsCount { get; set; }

        /// <summary>
        /// Заголовок информации (диаметр стержня)
        /// </summary>
        string WidthRebarsHeader { get; set; }

        /// <summary>
        /// Интервал между блоками (по умолчанию 25 мм)
        /// </summary>
        int WidthRebarsInterval { get; set; }

        /// <summary>
        /// Минимально возможное количество рядов - Ширина стержней 
        /// </summary>
        int WidthMinCount { get; set; }

        /// <summary>
        /// Максимально возможное количество рядов - Ширина стержней 
        /// </summary>
        int WidthMaxCount { get; set; }

        /// <summary>
        /// Вертикальный просвет в свету между рабочими стержнями - Ширина 
        /// </summary>
        ObservableCollection<SpaceBetweenRods> WidthSpaces { get; }

        /// <summary>
        /// Видимость группы параметров - Высота сечения - Имеются 2 и более рядов
        /// </summary>
        bool IsVisibleHeightRebars { get; set; }

        /// <summary>
        /// Количество - Высота
        /// </summary>
        int HeightRebarsCount { get; set; }

        /// <summary>
        /// Заголовок информации (диаметр стержня)
        /// </summary>
        string HeightRebarsHeader { get; set; }

        /// <summary>
        /// Интервал между блоками (по умолчанию 25 мм)
        /// </summary>
        int HeightRebarsInterval { get; set; }

        /// <summary>
        /// Минимально возможное количество рядов - Высота стержней 
        /// </summary>
        int HeightMinCount { get; set; }

        /// <summary>
        /// Максимально возможное количество рядов - Высота стержней 
        /// </summary>
        int HeightMaxCount { get; set; }

        /// <summary>
        /// Горизонтальный просвет в свету между рабочими стержнями - Высота 
        /// </summary>
        ObservableCollection<SpaceBetweenRods> HeightSpaces { get; }

        /// <summary>
        /// Графика - текст - просвет между стержнями
        /// </summary>
        ObservableCollection<DrawGeometryText> TextBetweenRods { get; }

        /// <summary>
        /// Графика - текст около респективного стрежня
        /// </summary>
        ObservableCollection<DrawGeometryText> RebarNumberText { get; }

        /// <summary>
        /// Инициализация данных - переопределять для каждого класса, унаследованного от <see cref="BaseWorkRebarsPosition"/>
        /// </summary>
        void Initialize();

        /// <summary>
        /// Подписка на вариант <see cref="Recalculated"/>
        /// </summary>
        void Subscribe();

        /// <summary>
        /// Отписка от варианта <see cref="Recalculated"/>
        /// </summary>
        void Unsubscribe();

        /// <summary>
        /// Задание расположения рабочих стержней из объекта сохранения
        /// </summary>
        /// <param name="sdo">Объект сохранения настройкек</param>
        void TrySetFromSdo(BaseWorkRebarsPositionSdo sdo);
    }
}
