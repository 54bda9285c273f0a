using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.Models;

namespace RenbeRia
{
    /// <summary>
    /// Отслеживание выбора элементов: при простое Revit сравнивает выбор активного документа с прежним и
    /// сообщает об изменении
    /// </summary>
    public class SelectionMonitor
    {
        private Document _document;
        private HashSet<ElementId> _selectedIds = new HashSet<ElementId>();

        /// <summary>
        /// Изменился список выбранных элементов (или активный документ)
        /// </summary>
        public event EventHandler<ElementSelectionChangedEventArgs> OnSelectionChanged;

        /// <summary>
        /// Сравнить выбор активного документа с прежним
        /// </summary>
        /// <param name="uiApplication">Приложение Revit</param>
        internal void Check(UIApplication uiApplication)
        {
            if (OnSelectionChanged == null)
                return;

            var uiDocument = uiApplication.ActiveUIDocument;
            var document = uiDocument?.Document;
            var selectedIds = uiDocument == null
                ? new HashSet<ElementId>()
                : new HashSet<ElementId>(uiDocument.Selection.GetElementIds());
            if (ReferenceEquals(document, _document) && selectedIds.SetEquals(_selectedIds))
                return;

            _document = document;
            _selectedIds = selectedIds;
            OnSelectionChanged?.Invoke(this, new ElementSelectionChangedEventArgs(document, new HashSet<ElementId>(selectedIds)));
        }
    }
}
