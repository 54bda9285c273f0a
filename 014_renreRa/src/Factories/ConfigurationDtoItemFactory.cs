/*
 * Converts a whole configuration between its JSON DTO and the editable ConfigurationItem, handing
 * each condition to ConditionDtoItemFactory. CreateFromDto first passes the DTO through
 * MigrateDto, then copies the scalar settings with enums cast from int and appends the converted
 * conditions. ToDto builds the reverse DTO and stamps it with schema version 1.
 */
namespace renreRa.Factories
{
    using System;
    using System.Linq;
    using Models;
    using Models.DTOs;

    /// <summary>
    /// Методы создания данных конфигурации из Dto
    /// </summary>
    public static class ConfigurationDtoItemFactory
    {
        /// <summary>
        /// Создает данные конфигурации из Dto
        /// </summary>
        /// <param name="dto">Объект конфигурации из Json</param>
        /// <param name="name">Имя конфигурации</param>
        /// <returns>Модель элемента данных конфигурации</returns>
        public static ConfigurationItem CreateFromDto(ConfigurationDto dto, string name = "")
        {
            if (dto == null)
                throw new ArgumentNullException(nameof(dto));

            // Runs before any field is read, so any change it makes to the DTO is what the copy
            // below sees.
            MigrateDto(dto);

            // A null name becomes an empty string. The SchemaVersion of the DTO is not read here.
            var result = new ConfigurationItem
            {
                Name = name ?? string.Empty,
                MainRoomDeterminate = (Enums.MainRoom)dto.MainRoomDeterminate,
                CutDoorSolids = dto.CutDoorSolids,
                ShouldProcessFrenchWindows = dto.ShouldProcessFrenchWindows,
                AttachingFinishingToBase = dto.AttachingFinishingToBase,
                JoinFinishingWalls = dto.JoinFinishingWalls,
                WallJoinsType = (Enums.WallJoinsType)dto.WallJoinsType,
                RemoveCreatedFinishingElements = dto.RemoveCreatedFinishingElements,
                BottomOffsetOrigin = (Enums.BottomOffsetOrigin)dto.BottomOffsetOrigin
            };

            // Conditions are appended in file order, and a null list gives a configuration with no
            // conditions.
            foreach (var conditionDto in dto.Conditions ?? Array.Empty<ConditionDto>())
            {
                result.Conditions.Add(ConditionDtoItemFactory.CreateFromDto(conditionDto));
            }

            return result;
        }

        /// <summary>
        /// Формирует модель объекта конфигурации для сохранения в Json
        /// </summary>
        /// <param name="configuration">Модель конфигурации к сохранению</param>
        /// <returns>Объект Dto для записи конфигурации в Json</returns>
        public static ConfigurationDto ToDto(ConfigurationItem configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            // SchemaVersion is written as 1 on every save. Conditions keep their order, and a null
            // entry in the collection makes ConditionDtoItemFactory.ToDto throw
            // ArgumentNullException.
            return new ConfigurationDto
            {
                SchemaVersion = 1,
                MainRoomDeterminate = (int)configuration.MainRoomDeterminate,
                CutDoorSolids = configuration.CutDoorSolids,
                ShouldProcessFrenchWindows = configuration.ShouldProcessFrenchWindows,
                AttachingFinishingToBase = configuration.AttachingFinishingToBase,
                JoinFinishingWalls = configuration.JoinFinishingWalls,
                WallJoinsType = (int)configuration.WallJoinsType,
                RemoveCreatedFinishingElements = configuration.RemoveCreatedFinishingElements,
                Conditions = (configuration.Conditions ?? new System.Collections.ObjectModel.ObservableCollection<ConditionItem>())
                    .Select(ConditionDtoItemFactory.ToDto)
                    .ToArray(),
                BottomOffsetOrigin = (int)configuration.BottomOffsetOrigin
            };
        }

        private static void MigrateDto(ConfigurationDto dto)
        {
        }
    }
}
