/*
 * Wraps a Revit structural column family instance with what the reinforcement code needs: its
 * geometry, neighbouring columns, reinforcement settings and the rebars created for it. The
 * constructor only records the instance and creates empty collections. TryToInitialize must
 * succeed before Solid, GetColumnRelationType or the coupler lookup are used, since they all read
 * Geometry. GetColumnRelationType compares this column's profile with the upper column's. The
 * coupler lookup compares this column with the lower one and caches the coupler type it finds
 * until one of the two clearing methods resets it.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia;
using elmeVio.Enums;
using elmeVio.Utils;
using RenbeRia.Utils;
using ModPlusAPI.Mvvm;
using Reinforcement.Common.Models;

namespace elmeVio.Models
{
    public class AdvancedColumn : ObservableObject, IAdvancedElement
    {
        /// <summary>
        /// Cache for GetCouplerTypeToConnectWithLowerColumn; null means either not yet computed or
        /// nothing found, so a failed search is repeated on every call.
        /// </summary>
        private FamilySymbol _couplerType;
        /// <summary>
        /// Columns start out selected.
        /// </summary>
        private bool _selected = true;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AdvancedColumn"/>
        /// </summary>
        /// <param name="familyInstance">Экземпляр семейства</param>
        public AdvancedColumn(FamilyInstance familyInstance)
        {
            Id = familyInstance.Id;
            Column = familyInstance;
            // Relations keeps a back reference to this column; no neighbours are assigned here.
            Relations = new AdvancedColumnRelations(this);
            CreatedWorkRebars = new List<Rebar>();
            CreatedTransverseShapes = new List<Rebar>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this column is selected
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                // A change notification is raised only when the value actually changes, so bound
                // views are not refreshed needlessly.
                if (Equals(value, _selected))
                    return;
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// Идентификатор колонны
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Элемент BuildingElement
        /// </summary>
        public Element Element => Column;

        /// <summary>
        /// Геометрия элемента в виде твердого тела
        /// </summary>
        public Solid Solid => Geometry.Solid;

        /// <summary>
        /// Экземпляр семейства колонны
        /// </summary>
        public FamilyInstance Column { get; }

        /// <summary>
        /// Геометрия колонны
        /// </summary>
        public AdvancedColumnGeometry Geometry { get; private set; }

        /// <summary>
        /// Свзанные с ней собственной колонной объекты
        /// </summary>
        public AdvancedColumnRelations Relations { get; }

        /// <summary>
        /// Данные для армирования
        /// </summary>
        public ReinforcementAdvancedData.ColumnReinforcementData ReinforcementData { get; set; }

        /// <summary>
        /// Созданные для колонины рабочие стержни с 1м переменным шагом для последующей манипуляции длинной
        /// </summary>
        public List<Rebar> CreatedWorkRebars { get; }

        /// <summary>
        /// Созданные для колонны поперечные стержни
        /// </summary>
        public List<Rebar> CreatedTransverseShapes { get; }

        /// <summary>
        /// Gets the column level
        /// </summary>
        public string Level { get; private set; }

        /// <summary>
        /// Gets the grouping parameter name value
        /// </summary>
        public string GroupParameterValue { get; private set; }

        /// <summary>
        /// Initialize class properties 
        /// </summary>
        /// <param name="useSymbolGeometry">Use family symbol geometry</param>
        /// <param name="errorMessage">Error message</param>
        /// <returns>Sucessfull initialize properties</returns>
        public bool TryToInitialize(bool useSymbolGeometry, out string errorMessage)
        {
            // A new geometry object is created on every call, so calling again replaces the
            // earlier geometry even if the new read fails.
            Geometry = new AdvancedColumnGeometry(this);

            // On failure errorMessage comes from the geometry reader, and Level keeps whatever
            // value it had before.
            if (!Geometry.TryGetGeometryData(useSymbolGeometry, out errorMessage))
                return false;

            // A missing level parameter gives an empty string rather than null.
            Level = Column
                .get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM)
                ?.AsValueString() ?? string.Empty;

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Try to set <see cref="GroupParameterValue"/> to <see cref="AdvancedColumn"/> class properties
        /// </summary>
        /// <param name="groupParameterName">Parameter name</param>
        public void TryToSetGroupParameter(string groupParameterName)
        {
            // An empty name, a missing parameter or an unlisted storage type all leave the value
            // as an empty string.
            string groupingParameterValue = string.Empty;

            if (!string.IsNullOrEmpty(groupParameterName))
            {
                var parameter = Column.LookupParameter(groupParameterName);
                if (parameter is not null)
                {
                    switch (parameter.StorageType)
                    {
                        // Text parameters are read raw, while numeric, id and untyped ones use
                        // their displayed value string, so values appear with units and element
                        // names as the user sees them.
                        case StorageType.String:
                            groupingParameterValue = parameter.AsString();
                            break;
                        case StorageType.None:
                        case StorageType.Integer:
                        case StorageType.Double:
                        case StorageType.ElementId:
                            groupingParameterValue = parameter.AsValueString();
                            break;
                    }
                }
            }

            GroupParameterValue = groupingParameterValue;
        }

        /// <summary>
        /// Gets connection type between top and middle columns
        /// </summary>
        public ColumnRelationType GetColumnRelationType()
        {
            // With no upper column, or one whose profile type this column's geometry does not
            // accept, the column is treated as the top of its stack.
            if (Relations.UpperColumn == null)
                return ColumnRelationType.Top;

            var upper = Relations.UpperColumn;

            if (!Geometry.IsApplicableProfileType(upper.Geometry.ProfileType))
                return ColumnRelationType.Top;

            // For circles the upper radius must be strictly smaller, and the difference after
            // FtToMm must be at least 100; for example, radii of 500 and 380 differ by 120, which
            // is a large difference.
            if (Geometry.ProfileType == ColumnProfileType.Circle)
            {
                if (Geometry.CircleProfileRadius > upper.Geometry.CircleProfileRadius
                    && Geometry.CircleProfileRadius.FtToMm() - upper.Geometry.CircleProfileRadius.FtToMm() >= 100)
                {
                    return ColumnRelationType.MiddleLargeDifference;
                }

                return ColumnRelationType.MiddleSmallDifference;
            }

            // For rectangles each side is rounded after FtToMm, and half the difference (the
            // offset at each face) is tested against 100. For example, a 600 side below a 400 side
            // gives (600-400)/2 = 100, a large difference, while 600 below 450 gives 75, a small
            // one. Either side alone is enough.
            if ((Geometry.RectangularProfileFirstLength > upper.Geometry.RectangularProfileFirstLength &&
                 (System.Math.Round(Geometry.RectangularProfileFirstLength.FtToMm()) -
                  System.Math.Round(upper.Geometry.RectangularProfileFirstLength.FtToMm())) /
                 2 >= 100) ||
                (Geometry.RectangularProfileSecondLength > upper.Geometry.RectangularProfileSecondLength &&
                 (System.Math.Round(Geometry.RectangularProfileSecondLength.FtToMm()) -
                  System.Math.Round(upper.Geometry.RectangularProfileSecondLength.FtToMm())) /
                 2 >= 100))
            {
                return ColumnRelationType.MiddleLargeDifference;
            }

            return ColumnRelationType.MiddleSmallDifference;
        }

        /// <summary>
        /// Gets a value indicating whether the column is match to provided column by provided parameter name
        /// </summary>
        /// <param name="advancedColumn">Column for matching</param>
        /// <param name="parameterName">Parameter name</param>
        /// <returns><c>True</c> if column has equal parameter</returns>
        public bool IsMatchByParameter(AdvancedColumn advancedColumn, string parameterName)
        {
            // Both columns must have the parameter with the same storage type; otherwise they
            // never match.
            var parameter = Column.LookupParameter(parameterName);

            if (parameter == null)
                return false;

            var parameterOfExtensibilityElement = advancedColumn.Column.LookupParameter(parameterName);

            if (parameterOfExtensibilityElement == null)
                return false;

            if (parameter.StorageType != parameterOfExtensibilityElement.StorageType)
                return false;

            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    // Doubles are compared in Revit internal units with a 0.01 tolerance instead
                    // of exact equality.
                    if (System.Math.Abs(parameter.AsDouble() - parameterOfExtensibilityElement.AsDouble()) < 0.01)
                        return true;

                    break;
                case StorageType.Integer:
                    if (parameter.AsInteger() == parameterOfExtensibilityElement.AsInteger())
                        return true;

                    break;
                case StorageType.ElementId:
                    if (parameter.AsElementId() == parameterOfExtensibilityElement.AsElementId())
                        return true;

                    break;
                case StorageType.String:
                    if (parameter.AsString() == parameterOfExtensibilityElement.AsString())
                        return true;

                    break;
                case StorageType.None:
                    if (parameter.AsValueString() == parameterOfExtensibilityElement.AsValueString())
                        return true;

                    break;
            }

            return false;
        }

        /// <summary>
        /// Gets created coupler type for rebars
        /// </summary>
        public FamilySymbol GetCouplerTypeToConnectWithLowerColumn()
        {
            // A search is made only while the cache is empty; it reads the reinforcement data of
            // both this column and the lower column, so both must be set.
            if (_couplerType == null)
            {
                var lowerColumn = Relations.LowerColumn;
                if (lowerColumn == null)
                    return _couplerType;

                // Couplers apply only when the cross-section areas agree within 0.1 in internal
                // units, and the lower column's small-difference joints are straight and set to
                // use couplers.
                if (System.Math.Abs(lowerColumn.Geometry.CrossSectionArea - Geometry.CrossSectionArea) < 0.1 &&
                    lowerColumn.ReinforcementData.JointsMiddleSmallDifference ==
                    WorkRebarsJointsMiddleSmallDifference.Straight &&
                    lowerColumn.ReinforcementData.JointsMiddleSmallDifferenceUseCouplers)
                {
                    // Map entries are tried in order, matched on the lower column's bar type first
                    // and this column's bar type second; the first entry whose coupler name
                    // resolves to a loaded type wins.
                    foreach (var couplerMapEntry in CouplerMap.Instance.Entries.Where(e => e.IsMatch(
                        lowerColumn.ReinforcementData.WorkingRebarBarType,
                        ReinforcementData.WorkingRebarBarType)))
                    {
                        // Coupler types are identified by the text "FamilyName. Name", which must
                        // equal the entry's stored string exactly.
                        _couplerType = CouplerMap.Instance.CouplerTypes
                            .FirstOrDefault(t => $"{t.FamilyName}. {t.Name}" == couplerMapEntry.CouplerType);

                        if (_couplerType != null)
                            break;
                    }
                }
            }

            return _couplerType;
        }

        public void SetNullCachedCouplerType()
        {
            // Clearing the cache makes the next lookup search again, for example after the
            // reinforcement data or the neighbouring columns change.
            _couplerType = null;
        }

        /// <summary>
        /// Still exists in model
        /// </summary>
        public bool StillExists()
        {
            // The stored Id is looked up in the currently active document, so a column from
            // another open document reads as missing.
            return ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(Id) != null;
        }

        public void ClearAnalysisCache()
        {
            // Resets the same coupler cache as SetNullCachedCouplerType.
            _couplerType = null;
        }
    }
}
