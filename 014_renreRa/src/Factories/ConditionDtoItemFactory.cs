/*
 * Converts a room finishing condition between the editable model and the serializable DTO. The
 * editable model keeps its lists in ObservableCollection instances and its modes as enums, while
 * the DTO keeps arrays and plain ints. CreateFromDto walks every DTO array, treating a null array
 * as empty, and appends new items to the collections of a fresh ConditionItem. ToDto goes the
 * other way and builds all arrays at once. Saving drops data: a group whose visibility flag is
 * false is written as empty arrays, entries with no display name are left out, and the wall filter
 * survives only in filter mode.
 */
namespace renreRa.Factories
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Models;
    using Models.DTOs;

    /// <summary>
    /// Выполняет преобразования моделей условий помещений из модели WPF-интерфейса в модель данных и обратно
    /// </summary>
    public static class ConditionDtoItemFactory
    {
        /// <summary>
        /// Формирует модель элемента условия из модели для сохранения
        /// </summary>
        /// <param name="dto">Объект конфигурации из Json</param>
        /// <returns>Модель элемента данных конфигурации</returns>
        public static ConditionItem CreateFromDto(ConditionDto dto)
        {
            // Enums are restored by a plain cast from int, so a stored number with no matching
            // member becomes an undefined enum value rather than an error. A missing baseboard
            // yields an empty BaseboardTypeItem, so SelectedBaseboard is never null after this
            // method.
            var conditionItem = new ConditionItem
            {
                LeadIntoDoorType = (Enums.LeadIntoDoorType)dto.LeadIntoDoorType,
                LeadIntoDoorValue = dto.LeadIntoDoorValue,
                BaseSelectionMode = (Enums.BaseSelectionMode)dto.BaseSelectionMode,
                FloorGroupBoxVisible = dto.FloorGroupBoxVisible,
                CeilingGroupBoxVisible = dto.CeilingGroupBoxVisible,
                WallGroupBoxVisible = dto.WallGroupBoxVisible,
                BaseboardGroupBoxVisible = dto.BaseboardGroupBoxVisible,
                SelectedBaseboard = dto.SelectedBaseboard != null ?
                    new BaseboardTypeItem
                    {
                        BaseboardTypeName = new TypeNameItem
                        {
                            DisplayName = dto.SelectedBaseboard.TypeName,
                            FamilyName = dto.SelectedBaseboard.FamilyName
                        },
                        Height = dto.SelectedBaseboard.Height,
                        OffsetOrigin = (Enums.BaseboardOffsetOrigin)dto.SelectedBaseboard.OffsetOrigin,
                        Offset = dto.SelectedBaseboard.OffsetMm
                    }
                    : new BaseboardTypeItem()
            };

            // Each loop below accepts a null array and appends into a collection of the new item,
            // so ConditionItem must create those collections itself. A null entry inside an array
            // throws on member access.
            foreach (var floor in dto.Floors ?? Array.Empty<FloorTypeDto>())
            {
                // Floors are loaded whatever FloorGroupBoxVisible says; ToDto writes them only for
                // a visible group, so a group saved as hidden comes back with no floors.
                conditionItem.FloorTypeItems.Add(new FloorTypeItem
                {
                    FloorTypeName = new TypeNameItem
                    {
                        DisplayName = floor.TypeName,
                        FamilyName = floor.FamilyName
                    },
                    LevelOffset = floor.LevelOffsetMm,
                    IsUnderWalls = floor.IsUnderWalls
                });
            }

            // Ceilings map the same way as floors, with the offset origin cast from int like the
            // other enums.
            foreach (var ceiling in dto.Ceilings ?? Array.Empty<CeilingTypeDto>())
            {
                conditionItem.CeilingTypeItems.Add(new CeilingTypeItem
                {
                    CeilingTypeName = new TypeNameItem
                    {
                        DisplayName = ceiling.TypeName,
                        FamilyName = ceiling.FamilyName
                    },
                    OffsetOrigin = (Enums.CeilingOffsetOrigin)ceiling.OffsetOrigin,
                    LevelOffset = ceiling.LevelOffsetMm,
                    TopOffset = ceiling.TopOffsetMm,
                    BoundaryOffset = ceiling.BoundaryOffsetMm
                });
            }

            // Each wall base is rebuilt in a fixed order: first its layers, then its selected base
            // type names, then its filter.
            foreach (var wallBase in dto.WallBases ?? Array.Empty<WallBaseDto>())
            {
                // Layers go into a plain array and keep the NumberLayer read from the file. ToDto
                // left out layers without a finishing type, so the numbers can have gaps: layers
                // 1, 2 and 3 saved with layer 2 empty come back as 1 and 3.
                var wallTypeBaseItem = new WallTypeBaseItem
                {
                    WallLayerItems = (wallBase.Layers ?? Array.Empty<WallLayerDto>())
                        .Select(layer => new WallLayerItem
                        {
                            NumberLayer = layer.NumberLayer,
                            FinishingTypeNameItem = new TypeNameItem
                            {
                                DisplayName = layer.FinishingWallTypeName,
                                FamilyName = layer.FinishingWallFamilyName
                            },
                            IsBorderRoom = layer.IsBorderRoom,
                            BottomOffset = layer.BottomOffsetMm,
                            TopOffset = layer.TopOffsetMm,
                            WallHeight = layer.WallHeight,
                            TopOffsetVisible = layer.TopOffsetVisible
                        }).ToArray()
                };

                // Only the display name of each base type is stored, so the restored TypeNameItem
                // entries have no FamilyName.
                foreach (var baseWallTypeName in wallBase.SelectedBaseTypeNames ?? Array.Empty<string>())
                {
                    wallTypeBaseItem.SelectedBaseTypeNameItems.Add(new TypeNameItem
                    {
                        DisplayName = baseWallTypeName
                    });
                }

                // Runs after all base type names are added, so it sees the complete list;
                // BasisFilterWalls is assigned only afterwards.
                wallTypeBaseItem.UpdateBaseTypeValidity();
                // This is null for a condition saved outside filter mode, because ToDto writes the
                // filter only for BaseSelectionMode.Filter.
                wallTypeBaseItem.BasisFilterWalls = wallBase.BasisFilterWalls;

                conditionItem.WallTypeBaseItems.Add(wallTypeBaseItem);
            }

            // Copy rules for floors, ceilings, walls and baseboards are mapped field by field into
            // their own collections, keeping file order.
            foreach (var rule in dto.FloorTypeParameterCopyRules ?? Array.Empty<ParameterCopyRuleDto>())
            {
                conditionItem.FloorTypeParameterCopyRules.Add(new ParameterCopyRule
                {
                    To = rule.To,
                    From = rule.From
                });
            }

            foreach (var rule in dto.CeilingTypeParameterCopyRules ?? Array.Empty<ParameterCopyRuleDto>())
            {
                conditionItem.CeilingTypeParameterCopyRules.Add(new ParameterCopyRule
                {
                    To = rule.To,
                    From = rule.From
                });
            }

            foreach (var rule in dto.WallTypeParameterCopyRules ?? Array.Empty<ParameterCopyRuleDto>())
            {
                conditionItem.WallTypeParameterCopyRules.Add(new ParameterCopyRule
                {
                    To = rule.To,
                    From = rule.From
                });
            }

            foreach (var rule in dto.BaseboardTypeParameterCopyRules ?? Array.Empty<ParameterCopyRuleDto>())
            {
                conditionItem.BaseboardTypeParameterCopyRules.Add(new ParameterCopyRule
                {
                    To = rule.To,
                    From = rule.From
                });
            }

            // Value rules go through AddFromDto, which also treats a null array as empty.
            AddFromDto(conditionItem.FloorTypeParameterValueRules, dto.FloorTypeParameterValueRules);
            AddFromDto(conditionItem.CeilingTypeParameterValueRules, dto.CeilingTypeParameterValueRules);
            AddFromDto(conditionItem.WallTypeParameterValueRules, dto.WallTypeParameterValueRules);
            AddFromDto(conditionItem.BaseboardTypeParameterValueRules, dto.BaseboardTypeParameterValueRules);

            return conditionItem;
        }

        /// <summary>
        /// Формирует модель DTO для сохранения условия из модели условия
        /// </summary>
        /// <param name="condition">Модель условия размещения</param>
        /// <returns>Объект Dto для записи конфигурации в Json</returns>
        public static ConditionDto ToDto(ConditionItem condition)
        {
            // A null condition fails at once instead of producing a DTO full of defaults.
            if (condition == null)
                throw new ArgumentNullException(nameof(condition));

            // Each array is built eagerly with ToArray, so the DTO is a snapshot that later edits
            // to the collections do not change. Each group flag gates its own data: with
            // FloorGroupBoxVisible false and three floors, Floors and both floor rule arrays are
            // written empty. Floors and ceilings without a display name are dropped, and the
            // baseboard becomes null when its group is hidden or it has no type name.
            return new ConditionDto
            {
                LeadIntoDoorType = (int)condition.LeadIntoDoorType,
                LeadIntoDoorValue = condition.LeadIntoDoorValue,
                BaseSelectionMode = (int)condition.BaseSelectionMode,
                FloorGroupBoxVisible = condition.FloorGroupBoxVisible,
                CeilingGroupBoxVisible = condition.CeilingGroupBoxVisible,
                WallGroupBoxVisible = condition.WallGroupBoxVisible,
                BaseboardGroupBoxVisible = condition.BaseboardGroupBoxVisible,

                SelectedBaseboard = condition.BaseboardGroupBoxVisible && condition.SelectedBaseboard?.BaseboardTypeName?.DisplayName != null
                    ? new BaseboardTypeDto
                    {
                        TypeName = condition.SelectedBaseboard.BaseboardTypeName.DisplayName,
                        FamilyName = condition.SelectedBaseboard.BaseboardTypeName.FamilyName,
                        Height = condition.SelectedBaseboard.Height,
                        OffsetOrigin = (int)condition.SelectedBaseboard.OffsetOrigin,
                        OffsetMm = condition.SelectedBaseboard.Offset
                    }
                    : null,

                Floors = condition.FloorGroupBoxVisible
                    ? (condition.FloorTypeItems ?? new ObservableCollection<FloorTypeItem>())
                    .Where(f => f.FloorTypeName?.DisplayName != null)
                    .Select(f => new FloorTypeDto
                    {
                        TypeName = f.FloorTypeName.DisplayName,
                        FamilyName = f.FloorTypeName.FamilyName,
                        LevelOffsetMm = f.LevelOffset,
                        IsUnderWalls = f.IsUnderWalls
                    }).ToArray()
                    : Array.Empty<FloorTypeDto>(),

                Ceilings = condition.CeilingGroupBoxVisible
                    ? (condition.CeilingTypeItems ?? new ObservableCollection<CeilingTypeItem>())
                    .Where(c => c.CeilingTypeName?.DisplayName != null)
                    .Select(c => new CeilingTypeDto
                    {
                        TypeName = c.CeilingTypeName.DisplayName,
                        FamilyName = c.CeilingTypeName.FamilyName,
                        OffsetOrigin = (int)c.OffsetOrigin,
                        LevelOffsetMm = c.LevelOffset,
                        TopOffsetMm = c.TopOffset,
                        BoundaryOffsetMm = c.BoundaryOffset
                    }).ToArray()
                    : Array.Empty<CeilingTypeDto>(),

                WallBases = condition.WallGroupBoxVisible
                    ? (condition.WallTypeBaseItems ?? new ObservableCollection<WallTypeBaseItem>())
                    .Select(wallBase => ToDto(wallBase, condition.BaseSelectionMode))
                    .ToArray()
                    : Array.Empty<WallBaseDto>(),

                FloorTypeParameterCopyRules = condition.FloorGroupBoxVisible
                    ? ToDto(condition.FloorTypeParameterCopyRules)
                    : Array.Empty<ParameterCopyRuleDto>(),
                CeilingTypeParameterCopyRules = condition.CeilingGroupBoxVisible
                    ? ToDto(condition.CeilingTypeParameterCopyRules)
                    : Array.Empty<ParameterCopyRuleDto>(),
                WallTypeParameterCopyRules = condition.WallGroupBoxVisible
                    ? ToDto(condition.WallTypeParameterCopyRules)
                    : Array.Empty<ParameterCopyRuleDto>(),
                BaseboardTypeParameterCopyRules = condition.BaseboardGroupBoxVisible
                    ? ToDto(condition.BaseboardTypeParameterCopyRules)
                    : Array.Empty<ParameterCopyRuleDto>(),

                FloorTypeParameterValueRules = condition.FloorGroupBoxVisible
                    ? ToDto(condition.FloorTypeParameterValueRules)
                    : Array.Empty<ParameterValueRuleDto>(),
                CeilingTypeParameterValueRules = condition.CeilingGroupBoxVisible
                    ? ToDto(condition.CeilingTypeParameterValueRules)
                    : Array.Empty<ParameterValueRuleDto>(),
                WallTypeParameterValueRules = condition.WallGroupBoxVisible
                    ? ToDto(condition.WallTypeParameterValueRules)
                    : Array.Empty<ParameterValueRuleDto>(),
                BaseboardTypeParameterValueRules = condition.BaseboardGroupBoxVisible
                    ? ToDto(condition.BaseboardTypeParameterValueRules)
                    : Array.Empty<ParameterValueRuleDto>()
            };
        }

        /// <summary>
        /// Shared by the four copy rule groups. A null collection gives an empty array, and rules
        /// are written as they are, with no check on empty names.
        /// </summary>
        private static ParameterCopyRuleDto[] ToDto(ObservableCollection<ParameterCopyRule> parameterCopyRules)
        {
            return (parameterCopyRules ?? new ObservableCollection<ParameterCopyRule>())
                .Select(r => new ParameterCopyRuleDto
                {
                    To = r.To,
                    From = r.From
                }).ToArray();
        }

        /// <summary>
        /// Same mapping for value rules: name and value are copied, and a null collection gives an
        /// empty array.
        /// </summary>
        private static ParameterValueRuleDto[] ToDto(ObservableCollection<ParameterValueRule> parameterValueRules)
        {
            return (parameterValueRules ?? new ObservableCollection<ParameterValueRule>())
                .Select(r => new ParameterValueRuleDto
                {
                    ParameterName = r.ParameterName,
                    Value = r.Value
                }).ToArray();
        }

        /// <summary>
        /// Appends to the given collection, so items already in it stay and duplicate rules from
        /// the file are not merged.
        /// </summary>
        private static void AddFromDto(
            ObservableCollection<ParameterValueRule> parameterValueRules, ParameterValueRuleDto[] dtos)
        {
            foreach (var dto in dtos ?? Array.Empty<ParameterValueRuleDto>())
            {
                parameterValueRules.Add(new ParameterValueRule
                {
                    ParameterName = dto.ParameterName,
                    Value = dto.Value
                });
            }
        }

        /// <summary>
        /// Chosen by overload resolution from the public ToDto for each wall base. The selection
        /// mode comes from the parent condition, because the filter is kept or dropped according to
        /// it.
        /// </summary>
        private static WallBaseDto ToDto(WallTypeBaseItem wallBase, Enums.BaseSelectionMode baseSelectionMode)
        {
            if (wallBase == null)
                throw new ArgumentNullException(nameof(wallBase));

            // Null items and blank names are skipped: "A", " " and a null item give just ["A"].
            var selectedBaseTypeNames = (wallBase.SelectedBaseTypeNameItems ?? new ObservableCollection<TypeNameItem>())
                .Select(x => x?.DisplayName)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToArray();

            // A layer with no finishing type name is left out, but the others keep their original
            // NumberLayer.
            var layers = (wallBase.WallLayerItems ?? Array.Empty<WallLayerItem>())
                .Where(l => l.FinishingTypeNameItem?.DisplayName != null)
                .Select(l => new WallLayerDto
                {
                    NumberLayer = l.NumberLayer,
                    FinishingWallTypeName = l.FinishingTypeNameItem.DisplayName,
                    FinishingWallFamilyName = l.FinishingTypeNameItem.FamilyName,
                    IsBorderRoom = l.IsBorderRoom,
                    BottomOffsetMm = l.BottomOffset,
                    TopOffsetMm = l.TopOffset,
                    WallHeight = l.WallHeight,
                    TopOffsetVisible = l.TopOffsetVisible
                })
                .ToArray();

            // In any mode other than Filter, BasisFilterWalls is written as null, so the filter is
            // lost once the condition is saved in that mode.
            return new WallBaseDto
            {
                SelectedBaseTypeNames = selectedBaseTypeNames,
                Layers = layers,
                BasisFilterWalls = baseSelectionMode == Enums.BaseSelectionMode.Filter
                    ? wallBase.BasisFilterWalls
                    : null
            };
        }
    }
}
