namespace solnoriaMultiOffset.Utils;

using System.Collections.Generic;
using System.Linq;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using ModPlusAPI;
using Teigha.DatabaseServices;

/// <summary>
/// Вспомогательные методы для работы с выбором объектов.
/// </summary>
public static class SelectionUtils
{
    /// <summary>
    /// Возвращает список объектов, которые должны быть смещены: сначала предвыбранные
    /// подходящие объекты, затем объекты выбранные вручную.
    /// </summary>
    /// <param name="document">Документ, в котором выполняется смещение.</param>
    /// <returns>Список объектов, которые должны быть смещены.</returns>
    public static List<ObjectId> GetSourceEntities(Document document)
    {
        // Pick-first objects are not run through Constants.Filter, so non-curve ids can arrive;
        // OffsetService skips them.
        PromptSelectionResult? preselectedSelection = document.Editor.SelectImplied();
        if (preselectedSelection is not null
            && preselectedSelection.Status == PromptStatus.OK
            && preselectedSelection.Value is not null)
        {
            List<ObjectId> preselectedEntities = preselectedSelection.Value
                .Cast<SelectedObject>()
                .Select(o => o.ObjectId)
                .ToList();

            // An empty pick-first set falls through to interactive selection instead of ending the
            // command.
            if (preselectedEntities.Count > 0)
            {
                return preselectedEntities;
            }
        }

        return GetEntitiesFromUser(document.Editor);
    }

    private static List<ObjectId> GetEntitiesFromUser(Editor editor)
    {
        PromptSelectionOptions selectionOptions = new()
        {
            MessageForAdding = Language.GetItem("msg1")
        };

        // The filter limits picking to the curve types the offset service can handle.
        PromptSelectionResult result = editor.GetSelection(selectionOptions, Constants.Filter);
        if (result.Status != PromptStatus.OK || result.Value is null)
        {
            // Cancel or an empty pick returns an empty list, which makes Execute end silently.
            return new List<ObjectId>();
        }

        return result.Value
            .Cast<SelectedObject>()
            .Select(o => o.ObjectId)
            .ToList();
    }
}
