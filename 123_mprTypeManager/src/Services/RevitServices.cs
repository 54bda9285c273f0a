/*
 * Loads every element type in the active document into a dictionary keyed by type id and attaches
 * each non-type element to the entry for its type; the UI then reads and edits these items. Saving
 * and deleting are handed to RenbeRiaEvent.Run, wrapped in SafeExecute, and each runs inside a
 * single transaction. A map from workset name to id, built in the constructor, lets a workset
 * chosen by name be written as an integer. The selection helpers replace the active document's
 * selection, and the static readers turn an element's parameters into items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Services;
using mprTypeManager.Enum;
using mprTypeManager.Models;

namespace mprTypeManager.Services
{
    public class RevitServices
    {
        /// <summary>
        /// Filled once in the constructor, so types or instances added to the model later appear
        /// only in a new instance of this class.
        /// </summary>
        private readonly Dictionary<long, TypeItem> _dsTypeItems;
        /// <summary>
        /// Maps user workset names to their integer ids; it is read when a WorkSet parameter is
        /// saved.
        /// </summary>
        private readonly Dictionary<string, int> _worksetDictionary;

        public RevitServices()
        {
            FilteredElementCollector fecTypes = new FilteredElementCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document).WhereElementIsElementType();
            FilteredElementCollector fecInstances = new FilteredElementCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                                       .WhereElementIsNotElementType();

            Dictionary<long, TypeItem> dictionary = new Dictionary<long, TypeItem>();
            // OfType drops any collector result that is not an ElementType.
            foreach (ElementType type in fecTypes.OfType<ElementType>())
            {
                dictionary.Add(type.Id.Value, new TypeItem(type));
            }

            foreach (Element el in fecInstances)
            {
                // An element whose type id matches no collected type, such as one with no type, is
                // left out.
                long id = el.GetTypeId().Value;
                if (dictionary.TryGetValue(id, out TypeItem typeItem))
                    typeItem.AddElement(el);
            }

            _dsTypeItems = dictionary;
            _worksetDictionary = GetWorkSetsDictionary();
        }

        /// <summary>
        /// Returns the values of the internal dictionary itself, not a copy.
        /// </summary>
        public IEnumerable<TypeItem> GetTypesItems() => _dsTypeItems.Values;

        public List<string> GetWorkSetsNames() => _worksetDictionary.Keys.ToList();

        public void SetValuesFromParameters()
        {
            RenbeRia.RenbeRiaEvent.Run(() => ModPlusAPI.SafeExecute.Execute(() =>
            {
                // The query runs once before the transaction; only edited items are written
                // back.
                var paramItemsChanged = _dsTypeItems
                    .Values.SelectMany(t => t.ParamItems)
                    .Where(p => p.IsChanged)
                    .ToList();

                // Every changed item is written inside one transaction, named by the localized
                // text for key tr1.
                using (Transaction t = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document))
                {
                    t.Start(Language.GetItem("tr1"));
                    foreach (ParamItem paramItem in paramItemsChanged)
                    {
                        Parameter parameter = paramItem.Parameter;
                        object value = paramItem.Value;
                        switch (paramItem.ParamDataType)
                        {
                            // The value is taken to be in the parameter's own unit and converted
                            // to internal units before writing. For example, 1000 for a millimetre
                            // parameter is stored as about 3.28 feet.
                            case ParamDataType.Double:
                                var unitType = parameter.GetUnitTypeId();
                                parameter.Set(UnitUtils.ConvertToInternalUnits((double)value, unitType));
                                break;
                            case ParamDataType.String:
                                // For the type-name item, the element is renamed instead of the
                                // parameter being set.
                                if (paramItem.IsTypeName)
                                {
                                    parameter.Element.Name = (string)value;
                                }
                                else parameter.Set((string)value);
                                break;
                            case ParamDataType.Integer:
                                parameter.Set((int)value);
                                break;
                            case ParamDataType.WorkSet:
                                // A name that matches no user workset leaves the parameter
                                // unchanged.
                                if (_worksetDictionary.TryGetValue((string)value, out int worksetId))
                                    parameter.Set(worksetId);
                                break;
                            case ParamDataType.Bool:
                                // Booleans are stored as the integer 1 or 0.
                                if ((bool)value)
                                    parameter.Set(1);
                                else parameter.Set(0);
                                break;
                        }

                    }

                    // The snapshot clears IsChanged, so a second save does not write the item
                    // again; it is taken only once the whole save is committed.
                    if (t.Commit() == TransactionStatus.Committed)
                    {
                        foreach (ParamItem paramItem in paramItemsChanged)
                            paramItem.TakeSnapshot();
                    }
                }
            }));
        }

        /// <summary>
        /// Makes a ParamItem for each parameter stored as Integer, Double, String or ElementId;
        /// parameters with no storage type are skipped.
        /// </summary>
        public static List<ParamItem> GetParametersTypes(Element el)
        {
            var typeParamItems = new List<ParamItem>();
            foreach (Parameter parameter in el.Parameters.OfType<Parameter>())
            {
                switch (parameter.StorageType)
                {
                    case StorageType.Integer:
                    case StorageType.Double:
                    case StorageType.String:
                    case StorageType.ElementId:
                        typeParamItems.Add(new ParamItem(parameter));
                        break;
                }
            }

            return typeParamItems;
        }

        /// <summary>
        /// Uses the same storage filter as GetParametersTypes but makes read-only items and also
        /// skips the two parameters with ids -1002001 and -1002002.
        /// </summary>
        public static List<ParamForReadItem> GetParametersInstances(Element el)
        {
            var instanceParamItems = new List<ParamForReadItem>();
            foreach (Parameter parameter in el.Parameters.OfType<Parameter>())
            {
                switch (parameter.StorageType)
                {
                    case StorageType.Integer:
                    case StorageType.Double:
                    case StorageType.String:
                    case StorageType.ElementId:
                        if (parameter.Id.Value == -1002001L ||
                            parameter.Id.Value == -1002002L)
                        {
                            // Inside the switch, continue moves on to the next parameter, so the
                            // Add below is skipped.
                            continue;
                        }

                        instanceParamItems.Add(new ParamForReadItem(parameter));
                        break;
                }
            }

            return instanceParamItems;
        }

        /// <summary>
        /// Selects the type and posts the Type Properties command for it. The result is true only
        /// when posting throws InvalidOperationException. PostCommand only queues the command, so
        /// the dialog has not opened yet when this returns, and a user cancel is not reported here.
        /// </summary>
        public bool OpenEditParametersDialog(ElementId typeId)
        {
            var ids = new List<ElementId> { typeId };
            var uiDoc = RenbeRia.ModPlus.UiApplication;

            // The type has to be the current selection for the posted command to act on it.
            uiDoc.ActiveUIDocument.Selection.SetElementIds(ids);
            bool isCanceledDialog = false;
            try
            {
                var cmdId = RevitCommandId.LookupPostableCommandId(PostableCommand.TypeProperties);
                uiDoc.PostCommand(cmdId);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                isCanceledDialog = true;
            }

            return isCanceledDialog;
        }

        /// <summary>
        /// Makes the element the only selected one and asks the active view to show it.
        /// </summary>
        public void ShowElement(ElementId id)
        {
            List<ElementId> ids = new List<ElementId> { id };
            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;

            uiDoc.Selection.SetElementIds(ids);
            uiDoc.ShowElements(id);
        }

        /// <summary>
        /// Replaces the current selection with the given ids and leaves the view as it is.
        /// </summary>
        public void ShowElements(List<ElementId> ids)
        {
            var uiDoc = RenbeRia.ModPlus.UiApplication;
            uiDoc.ActiveUIDocument.Selection.SetElementIds(ids);
        }

        /// <summary>
        /// Selects the elements behind the given items; an empty sequence clears the selection.
        /// </summary>
        public void SetSelected(IEnumerable<InstanceItem> instanceItems)
        {
            var ids = instanceItems.Select(instance => instance.Id).ToList();
            var uiDoc = RenbeRia.ModPlus.UiApplication;
            uiDoc.ActiveUIDocument.Selection.SetElementIds(ids);
        }

        /// <summary>
        /// Deletes all the given types in one transaction and records a success or a warning for
        /// each one. A failed deletion is caught, so it does not stop the rest. Revit also deletes
        /// elements that depend on a deleted type, such as its instances. The results are shown
        /// over the Revit window, and then afterCommit runs.
        /// </summary>
        public void DeleteTypes(IEnumerable<TypeItem> typeItems, Action? afterCommit = null)
        {
            RenbeRia.RenbeRiaEvent.Run(() => ModPlusAPI.SafeExecute.Execute(() =>
            {
                var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                ResultService resultService = new ResultService();
                using (Transaction t = new Transaction(doc, Language.GetItem("tr2")))
                {
                    t.Start();
                    foreach (TypeItem typeItem in typeItems)
                    {
                        try
                        {
                            doc.Delete(typeItem.Id);
                            resultService.Add(Language.GetItem("msg5"), typeItem.TypeName, ModPlusAPI.Enums.ResultItemType.Success);
                        }
                        catch
                        {
                            resultService.Add(Language.GetItem("msg6"), typeItem.TypeName, ModPlusAPI.Enums.ResultItemType.Warning);
                        }
                    }

                    // Commit runs even when some deletions failed, so the successful ones are
                    // kept.
                    t.Commit();
                }

                resultService.Show(RenbeRia.ModPlus.GetRevitWindowHandle());
                
                // The action must be called after the transaction is complete
                afterCommit?.Invoke();
            }));
        }

        /// <summary>
        /// Only user worksets are included, keyed by name with the integer form of each id as the
        /// value.
        /// </summary>
        private Dictionary<string, int> GetWorkSetsDictionary()
        {
            return new FilteredWorksetCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document).OfKind(WorksetKind.UserWorkset)
                .ToDictionary(workset => workset.Name, workset => workset.Id.IntegerValue);
        }
    }
}
