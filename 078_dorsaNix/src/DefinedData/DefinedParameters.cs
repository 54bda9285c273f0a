/*
 * Static table of the plugin's shared parameters, each built by Create from a key, a fixed GUID, a
 * spec type and a description. ParameterGuids projects the table in the same order. GetParameter
 * returns the first entry with the given key and throws InvalidOperationException if none matches.
 * GetParameters is lazy, so its lookups run only when the result is enumerated. Static property
 * initializers run in text order, so Parameters is built before ParameterGuids reads it. Moving
 * ParameterGuids above it would make type initialization fail on a null list.
 */
namespace dorsaNix.DefinedData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using Models;

    /// <summary>
    /// Общие параметры плагина: имя, GUID и тип каждого параметра, по которым плагин создает их в документе
    /// (привязка к помещениям) и находит их значения
    /// </summary>
    public static class DefinedParameters
    {
        /// <summary>
        /// Все параметры плагина в порядке <see cref="ParameterKeyName"/>
        /// </summary>
        public static IReadOnlyList<ParameterInfo> Parameters { get; } = new List<ParameterInfo>
        {
            Create(ParameterKeyName.FlatId, "f8eb98ae-cf4b-4821-bd58-aa367da767cc", SpecTypeId.Currency, "Идентификатор квартиры: общий для всех помещений квартиры"),
            Create(ParameterKeyName.FunctionalPurpose, "70c86922-dcf2-4e13-9b6d-b214549c09cd", SpecTypeId.String.Text, "Функциональное назначение помещения"),
            Create(ParameterKeyName.RoomNumber, "8be1cd7d-94fa-4419-8a29-ab63de3cc694", SpecTypeId.String.Text, "Номер помещения в квартире"),
            Create(ParameterKeyName.RoomIndex, "6eff9641-455f-4a97-918f-9d28f1108ba7", SpecTypeId.String.Text, "Индекс помещения среди помещений квартиры с тем же наименованием"),
            Create(ParameterKeyName.RoomType, "23d07f7c-bcd7-41d2-a7a6-bd532e5af876", SpecTypeId.String.Text, "Тип помещения: жилое, нежилое, неотапливаемое"),
            Create(ParameterKeyName.FinishingThickness, "ea12ade4-4395-4e54-8ef9-7b0da417be96", SpecTypeId.Currency, "Толщина отделки, мм"),
            Create(ParameterKeyName.AreaFactor, "cd7da40b-baea-4d78-9275-8f31436fe07a", SpecTypeId.Currency, "Коэффициент площади помещения"),
            Create(ParameterKeyName.RoundedArea, "6aaa4f5b-151c-47a3-9160-55a0f2e961be", SpecTypeId.Area, "Округленная площадь помещения"),
            Create(ParameterKeyName.AreaWithFactor, "eff5bbd0-9b7f-486a-ade5-6b4870be950a", SpecTypeId.Area, "Площадь помещения с коэффициентом"),
            Create(ParameterKeyName.FlatTag, "1c624826-b597-4940-ae77-a7d79da0cc50", SpecTypeId.Currency, "1 - в помещении ставится марка квартиры"),
            Create(ParameterKeyName.LivingRoomsCount, "64a10e89-ebbe-4d6a-9475-6fe0c6c3460f", SpecTypeId.Currency, "Количество жилых комнат квартиры"),
            Create(ParameterKeyName.LevelsCount, "c80cd426-1844-4a08-b0bc-40328da08ab6", SpecTypeId.Currency, "Количество уровней квартиры"),
            Create(ParameterKeyName.FlatType, "67888c05-da76-4ea1-a1f5-c136d62f6ce7", SpecTypeId.String.Text, "Тип квартиры"),
            Create(ParameterKeyName.FlatNumber, "edf71e53-183c-4855-a852-4a536473ba66", SpecTypeId.String.Text, "Номер квартиры"),
            Create(ParameterKeyName.LivingArea, "5d536353-ceab-4767-8243-539f2bcc9965", SpecTypeId.Area, "Жилая площадь квартиры"),
            Create(ParameterKeyName.FlatArea, "b858b5aa-07d2-4d25-a482-1556c66e84a9", SpecTypeId.Area, "Площадь квартиры"),
            Create(ParameterKeyName.TotalArea, "023cbfbd-e053-406a-8453-19909cab350d", SpecTypeId.Area, "Общая площадь квартиры"),
            Create(ParameterKeyName.TotalAreaWithoutFactor, "8ae2420e-f193-4edb-b586-29e734702006", SpecTypeId.Area, "Общая площадь квартиры без коэффициента"),
            Create(ParameterKeyName.UnheatedRoomsArea, "7d6ae9bc-4cff-4252-9c5b-322b5b1fbffa", SpecTypeId.Area, "Площадь неотапливаемых помещений квартиры"),
            Create(ParameterKeyName.UnheatedRoomsAreaWithFactor, "a7e7496c-81ab-48e3-9ae3-08652892a3ed", SpecTypeId.Area, "Площадь неотапливаемых помещений квартиры с коэффициентом"),
            Create(ParameterKeyName.Additional_Mezzanine, "8ad934d5-857f-4ba9-a57a-16c49d2f2deb", SpecTypeId.Boolean.YesNo, "Помещение - антресоль"),
        };

        /// <summary>
        /// GUID всех параметров плагина
        /// </summary>
        public static IReadOnlyList<Guid> ParameterGuids { get; } = Parameters.Select(p => p.Guid).ToList();

        /// <summary>
        /// Параметр по ключу
        /// </summary>
        /// <param name="keyName">Ключ параметра</param>
        public static ParameterInfo GetParameter(ParameterKeyName keyName) => Parameters.First(p => p.KeyName == keyName);

        /// <summary>
        /// Параметры по ключам
        /// </summary>
        /// <param name="keyNames">Ключи параметров</param>
        public static IEnumerable<ParameterInfo> GetParameters(IEnumerable<ParameterKeyName> keyNames) => keyNames.Select(GetParameter);

        /// <summary>
        /// Create derives the parameter name as "ZV_" plus the key's enum name with "Additional_"
        /// removed. For example, FlatId gives "ZV_FlatId" and Additional_Mezzanine gives
        /// "ZV_Mezzanine". Two keys that differ only by that prefix would get the same name. A
        /// malformed GUID string makes new Guid throw FormatException, which fails initialization
        /// of the whole class. The display label is fetched from LabelUtils once, when the table is
        /// built.
        /// </summary>
        private static ParameterInfo Create(ParameterKeyName keyName, string guid, ForgeTypeId type, string description)
        {
            // Every parameter gets the same fixed attributes. They all go into the data parameter
            // group, are user-modifiable and visible, and may hold different values between
            // groups. Only the key, the name, the GUID, the type and the description vary.
            return new ParameterInfo
            {
                KeyName = keyName,
                Name = "ZV_" + keyName.ToString().Replace("Additional_", string.Empty),
                Guid = new Guid(guid),
                ParameterType = type,
                ParameterTypeDisplayString = LabelUtils.GetLabelForSpec(type),
                ParameterGroup = BuiltInParameterGroup.PG_DATA,
                UserModifiable = true,
                Description = description,
                Visible = true,
                SetAllowableBetweenGroups = true
            };
        }
    }
}
