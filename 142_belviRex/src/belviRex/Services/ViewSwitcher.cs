namespace belviRex.Services
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia;

    /// <summary>
    /// Виды, по которым идет обработка: перебор делает каждый вид текущим, <see cref="Restore"/> возвращает вид
    /// пользователя. В режимах выбранных элементов и текущего вида перебирается только текущий вид
    /// </summary>
    internal class ViewSwitcher : IEnumerable<View>
    {
        private readonly SelectionMode _selectionMode;
        private List<View> _views;
        private View _initialView;

        /// <summary>
        /// Виды задаются выбором в диспетчере проекта (<see cref="SelectViews"/>)
        /// </summary>
        /// <param name="selectionMode">Режим работы с выбором</param>
        public ViewSwitcher(SelectionMode selectionMode)
        {
            _selectionMode = selectionMode;
        }

        /// <summary>
        /// Виды заданы
        /// </summary>
        /// <param name="selectionMode">Режим работы с выбором</param>
        /// <param name="views">Виды</param>
        public ViewSwitcher(SelectionMode selectionMode, List<View> views)
        {
            _selectionMode = selectionMode;
            _views = views;
        }

        /// <summary>
        /// Запоминает текущий вид и, в режиме выбранных видов без заданных видов, берет виды, выбранные в
        /// диспетчере проекта
        /// </summary>
        public void SelectViews()
        {
            var uiDocument = ModPlus.UiApplication.ActiveUIDocument;
            _initialView = uiDocument.ActiveView;
            if (_selectionMode == SelectionMode.SelectedViews && _views == null)
            {
                _views = uiDocument.Selection.GetElementIds()
                    .Select(id => uiDocument.Document.GetElement(id))
                    .OfType<View>()
                    .Where(v => !v.IsTemplate)
                    .ToList();
            }
        }

        /// <summary>
        /// Возвращает вид, бывший текущим до перебора
        /// </summary>
        public void Restore()
        {
            var uiDocument = ModPlus.UiApplication.ActiveUIDocument;
            if (_initialView != null && uiDocument.ActiveView?.Id != _initialView.Id)
                uiDocument.ActiveView = _initialView;
        }

        /// <inheritdoc />
        public IEnumerator<View> GetEnumerator()
        {
            var uiDocument = ModPlus.UiApplication.ActiveUIDocument;
            if (_initialView == null)
                _initialView = uiDocument.ActiveView;

            if (_selectionMode != SelectionMode.SelectedViews || _views == null)
            {
                yield return uiDocument.ActiveGraphicalView;
                yield break;
            }

            foreach (var view in _views)
            {
                uiDocument.ActiveView = view;
                yield return view;
            }
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
