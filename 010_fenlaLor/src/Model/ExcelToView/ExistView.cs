/*
 * Wraps an existing Revit view for a view-picking list, keeping its id, name, type and scale
 * settings. The constructor records the view's scale as the origin value, and IsScaleChanged
 * compares the edited Scale with it. IsEmpty queries the active document the first time only and
 * caches the answer. The Match overloads compare against other existing views or against requested
 * new views by type and name.
 */
using fenlaLor.Utils;
using Autodesk.Revit.DB;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using ModPlusAPI.Mvvm;
using RenbeRia;
using fenlaLor.Enums;

namespace fenlaLor.Model.ExcelToView
{
    using View = Autodesk.Revit.DB.View;

    public class ExistView : ObservableObject
    {
        private readonly int _originScale;
        private bool _scaleByView;
        private int _scale;

        /// <summary>
        /// Вспомогательная переменная. Хранит информацию - пуст ли вид: нет элементов, абстрактного примитива.
        /// При каждой выборке элементов на виде выборка списка видов сбрасывается
        /// </summary>
        private bool? _isEmpty;

        public ExistView(View view)
        {
            ViewId = view.Id;
            Name = view.Name;
            _originScale = view.Scale;
            _scale = view.Scale;
            // Only drafting views, legends and schedules are accepted; any other view type throws
            // ArgumentOutOfRangeException.
            ViewType = view.ViewType switch
            {
                Autodesk.Revit.DB.ViewType.DraftingView => AvailableViewType.DraftingView,
                Autodesk.Revit.DB.ViewType.Legend => AvailableViewType.Legend,
                Autodesk.Revit.DB.ViewType.Schedule => AvailableViewType.Schedule,
                _ => throw new ArgumentOutOfRangeException(nameof(view.ViewType), view.ViewType, null)
            };

            ViewTypeDisplayName = ViewType.ToDisplayName();
        }

        public ElementId ViewId { get; }

        public string Name { get; }
        public string ViewTypeDisplayName { get; }
        public AvailableViewType ViewType { get; }

        public bool IsEnabledScale => ViewType != AvailableViewType.Schedule && ScaleByView;
        public bool IsVisibleScaleSettings => ViewType != AvailableViewType.Schedule;

        public bool ScaleByView
        {
            get => _scaleByView;
            set
            {
                if (_scaleByView == value)
                    return;

                _scaleByView = value;

                OnPropertyChanged(nameof(ScaleByView));
                // IsEnabledScale depends on ScaleByView, so both notifications are raised.
                OnPropertyChanged(nameof(IsEnabledScale));
            }
        }

        public int Scale
        {
            get => _scale;
            set
            {
                if (_scale == value)
                    return;

                _scale = value;

                OnPropertyChanged(nameof(Scale));
            }
        }

        public bool IsScaleChanged() => _originScale != _scale;

        public bool IsEmpty()
        {
            // The result is computed once per instance, so changes in the view afterwards are not
            // seen.
            if (_isEmpty.HasValue)
                return _isEmpty.Value;

            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            if (ViewType == AvailableViewType.Schedule)
            {
                // A schedule counts as empty when its body section has zero rows.
                var viewSchedule = (ViewSchedule)doc.GetElement(ViewId);
                var tableSectionData = viewSchedule.GetTableData().GetSectionData(SectionType.Body);
                _isEmpty = tableSectionData.NumberOfRows == 0;
            }
            else
            {
                var elements = new FilteredElementCollector(doc, ViewId).ToElements();
                // Other views count as empty unless some element in the view has a category.
                var nonEmpty = elements.Any(x => x.Category != null);
                _isEmpty = !nonEmpty;
            }

            return _isEmpty.Value;
        }

        public bool Match(ExistView otherView)
        {
            // Two views match only when they have the same type and their names are equal ignoring
            // case, so "Plan" and "PLAN" conflict.
            if (ViewType != otherView.ViewType)
                return false;
            return Name.Equals(otherView.Name, StringComparison.OrdinalIgnoreCase);
        }

        public bool Match(NewView otherView)
        {
            if (ViewType != otherView.ViewType)
                return false;
            return Name.Equals(otherView.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
