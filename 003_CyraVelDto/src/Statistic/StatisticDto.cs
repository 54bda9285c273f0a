using System;
using System.Collections.Generic;
using CyraVel.Dto.Enums;

namespace CyraVel.Dto.Statistic
{
    /// <summary>
    /// Один счётчик: текущее значение и предыдущее для отображения тренда.
    /// </summary>
    public class CounterDto
    {
        public CounterDto()
        {
        }

        /// <summary>
        /// Previous holds the prior value so the trend can be shown, for example 120 now against
        /// 100 before.
        /// </summary>
        public CounterDto(string key, string name, long value, long previous)
        {
            Key = key;
            Name = name;
            Value = value;
            Previous = previous;
        }

        public string Key { get; set; }
        public string Name { get; set; }
        public long Value { get; set; }
        public long Previous { get; set; }
    }

    /// <summary>
    /// Серия графика: одна линия в легенде.
    /// </summary>
    public class ChartSeriesDto
    {
        public string Key { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Выровнен по <see cref="ChartDto.Buckets"/>; нули - «не было».
        /// </summary>
        public List<long> Values { get; set; } = new List<long>();
    }

    /// <summary>
    /// Данные для графика: ось времени и серии.
    /// </summary>
    public class ChartDto
    {
        /// <summary>
        /// Buckets, Labels and FullLabels are read by index and must stay the same length.
        /// </summary>
        public StatisticGranularity Granularity { get; set; }
        public List<DateTime> Buckets { get; set; } = new List<DateTime>();

        /// <summary>
        /// Деления оси X, одинаковые во всех трёх графиках (лейбл бара, подпись в тултипе).
        /// </summary>
        public List<string> Labels { get; set; } = new List<string>();

        /// <summary>
        /// Полные подписи деления (для тултипа: дата, месяц+год, год) - по индексам <see cref="Labels"/>.
        /// </summary>
        public List<string> FullLabels { get; set; } = new List<string>();

        public List<ChartSeriesDto> Series { get; set; } = new List<ChartSeriesDto>();
    }

    public class CountriesDto
    {
        /// <summary>
        /// Пользователи по всем странам (для процентов).
        /// </summary>
        public long TotalUsers { get; set; }

        /// <summary>
        /// Кроме того сколько получили поменявшие страну.
        /// </summary>
        public long MovedUsers { get; set; }
        /// <summary>
        /// Each row is one country; TotalUsers is the base for the percentages.
        /// </summary>
        public List<CountryRowDto> Rows { get; set; } = new List<CountryRowDto>();
    }

    /// <summary>
    /// Страна в таблице "география".
    /// </summary>
    public class CountryRowDto
    {
        public string Country { get; set; }
        /// <summary>
        /// IsUnknown marks a row without a resolved country.
        /// </summary>
        public string DisplayName { get; set; } // локализованное имя для системных из ISO
        public bool IsUnknown { get; set; }

        /// <summary>
        /// Пользователи страницей по стране запроса.
        /// </summary>
        public long UniqueUsers { get; set; }

        /// <summary>
        /// Запуски страницей по стране запроса.
        /// </summary>
        public long Starts { get; set; }

        /// <summary>
        /// Страна по IP (справочно).
        /// </summary>
        public long IpUniqueUsers { get; set; }

        /// <summary>
        /// Запуски страницей по стране тоже попавшей в границу попала по IP.
        /// </summary>
        public long IpStarts { get; set; }
    }

    /// <summary>
    /// Какой продукт подходит подпункту (а может и пункта если в прямую) - подстановка иконок и группировка.
    /// </summary>
    public class ComponentRowDto
    {
        /// <summary>
        /// Name is the key used for grouping; DisplayName is only for display.
        /// </summary>
        public string Name { get; set; } // ключ
        public string DisplayName { get; set; } // имя в программе
        public string Product { get; set; } // продукт, для которого плагин

        /// <summary>
        /// Starts and UniqueUsers cover all sub-items of the period.
        /// </summary>
        public ComponentKind Kind { get; set; }

        /// <summary>
        /// Запусков всеми подпунктами периода.
        /// </summary>
        public long Starts { get; set; }

        /// <summary>
        /// Пользователей всеми подпунктами периода (для процентов от пользователей компонента).
        /// </summary>
        public long UniqueUsers { get; set; }

        /// <summary>
        /// Есть хоть один под-плагин.
        /// </summary>
        public bool HasSubPlugins { get; set; }
    }
}
