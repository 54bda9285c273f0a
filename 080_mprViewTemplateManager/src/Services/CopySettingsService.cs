namespace mprViewTemplateManager.Services
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Services;

    /// <summary>
    /// Копирование настроек шаблонов видов
    /// </summary>
    public static class CopySettingsService
    {
        /// <summary>
        /// Копирует параметры от источника к целевым шаблонам
        /// </summary>
        /// <param name="source">Источник</param>
        /// <param name="targets">Целевые шаблоны</param>
        /// <param name="paramIds">Идентификаторы параметров</param>
        /// <param name="copyControlledFlags">Признак: копировать контролируемые параметры</param>
        /// <param name="resultService">Сервис результатов</param>
        /// <returns>Количество изменённых шаблонов</returns>
        public static int Apply(
            ViewTemplateWrapper source,
            IReadOnlyList<ViewTemplateWrapper> targets,
            IReadOnlyCollection<ElementId> paramIds,
            bool copyControlledFlags,
            ResultService resultService)
        {
            var sourceView = source.ViewTemplate;
            // The name is misleading: this holds the source's non-controlled ids, captured before
            // CopyTo overwrites them for each target, so they can be put back before commit.
            var sourceControlledIds = new HashSet<ElementId>(sourceView.GetNonControlledTemplateParameterIds());
            // Snapshot of every template parameter of the source, used to build each target's
            // ignore set.
            var sourceParamIds = new HashSet<ElementId>(sourceView.GetTemplateParameterIds());
            var counter = 0;
            // All targets change in one transaction, so any unexpected exception rolls back every
            // target and the source restore together.
            using (var transaction = new Transaction(sourceView.Document))
            {
                transaction.Start(Language.GetPluginLocalName(ModPlusConnector.Instance));
                try
                {
                    // A target counts only when CopyTo reports that at least one parameter was
                    // applied.
                    foreach (var target in targets)
                    {
                        if (CopyTo(source, target, paramIds, sourceParamIds, copyControlledFlags, resultService))
                            counter += 1;
                    }

                    // Вернуть неконтролируемые параметры источнику
                    sourceView.SetNonControlledTemplateParameterIds(sourceControlledIds);
                    transaction.Commit();
                }
                catch
                {
                    // Undoes partial edits, including the temporary non-controlled set on the
                    // source, then rethrows to the caller.
                    transaction.RollBack();
                    throw;
                }
            }

            // Wrappers cache template state, so they are reread after commit; the source is
            // included because its flags were changed and then restored.
            source.RefreshFromRevit();
            foreach (var target in targets)
            {
                target.RefreshFromRevit();
            }

            return counter;
        }

        /// <summary>
        /// Копирует параметры источника к цели
        /// </summary>
        /// <param name="source">Источник</param>
        /// <param name="target">Цель</param>
        /// <param name="paramIds">Параметры, которые нужно скопировать</param>
        /// <param name="sourceParamIds">Параметры источника</param>
        /// <param name="copyControlledFlags">Признак: копировать сведения о контроле параметров</param>
        /// <param name="resultService">Сервис результатов</param>
        /// <returns>Признак - выполнено ли копирование (в т.ч. полностью или частично)</returns>
        private static bool CopyTo(
            ViewTemplateWrapper source,
            ViewTemplateWrapper target,
            IReadOnlyCollection<ElementId> paramIds,
            ICollection<ElementId> sourceParamIds,
            bool copyControlledFlags,
            ResultService resultService)
        {
            // Only parameters the target template also has can be copied; for example, chosen {A,
            // B, C} against a target with {B, C, D} gives {B, C}.
            var paramsForCopy = new HashSet<ElementId>(paramIds);
            paramsForCopy.IntersectWith(target.GetTemplateParamIds());
            // Nothing in common means the target is skipped without touching the source flags and
            // without adding a message.
            if (paramsForCopy.Count == 0)
                return false;

            // ApplyViewTemplateParameters copies only what the source controls, so every other
            // source parameter is marked non-controlled for this one call.
            var parametersForIgnore = new HashSet<ElementId>(sourceParamIds);
            parametersForIgnore.ExceptWith(paramsForCopy);
            // This changes the source itself; Apply restores the original set after the loop.
            source.ViewTemplate.SetNonControlledTemplateParameterIds(parametersForIgnore);
            try
            {
                // Revit throws when the target cannot take the parameters the source defines; that
                // target is reported and counted as unchanged.
                target.ViewTemplate.ApplyViewTemplateParameters(source.ViewTemplate);
            }
            catch (ApplicationException)
            {
                // Один из шаблонов не имеет параметров, с которыми определён шаблон источника - просто оставим сообщение
                resultService.Add(string.Format(Language.GetItem("msg11"), target.Name), ModPlusAPI.Enums.ResultItemType.Information);
                return false;
            }

            // Scale is set directly after applying the template parameters, and only when it was
            // chosen and the target has it.
            if (paramsForCopy.Contains(ViewTemplateParamIds.Scale))
                CopyScale(source, target);

            // Without this flag, the target keeps its own controlled states and only values are
            // copied.
            if (copyControlledFlags)
                SetControlledFlags(source, target, paramsForCopy, resultService);

            return true;
        }

        /// <summary>
        /// Копирует масштаб источника
        /// </summary>
        /// <param name="source">Источник</param>
        /// <param name="target">Цель</param>
        private static void CopyScale(ViewTemplateWrapper source, ViewTemplateWrapper target)
        {
            var sourceScale = source.ViewTemplate.Scale;
            var targetScale = target.ViewTemplate.Scale;
            // The assignment happens only when the scale differs, so an equal scale causes no
            // write.
            if (targetScale != sourceScale)
                target.ViewTemplate.Scale = sourceScale;
        }

        /// <summary>
        /// Копирует сведения о контроле параметров
        /// </summary>
        /// <param name="source">Источник</param>
        /// <param name="target">Цель</param>
        /// <param name="paramIds">Параметры</param>
        /// <param name="resultService">Сервис результатов</param>
        private static void SetControlledFlags(ViewTemplateWrapper source, ViewTemplateWrapper target, IEnumerable<ElementId> paramIds, ResultService resultService)
        {
            // Starts from the target's current non-controlled set, so parameters outside paramIds
            // keep their state.
            var parametersForIgnore = new HashSet<ElementId>(target.ViewTemplate.GetNonControlledTemplateParameterIds());
            foreach (var elementId in paramIds)
            {
                // Each copied parameter takes the source's controlled state from the wrapper; the
                // source's Revit flags are restored only later in Apply.
                if (source.IsParamControlled(elementId))
                    parametersForIgnore.Remove(elementId);
                else
                    parametersForIgnore.Add(elementId);
            }

            try
            {
                target.ViewTemplate.SetNonControlledTemplateParameterIds(parametersForIgnore);
            }
            catch (ApplicationException)
            {
                // Один из шаблонов не имеет параметров, с которыми определён шаблон источника - просто оставим сообщение
                resultService.Add(string.Format(Language.GetItem("msg12"), target.Name), ModPlusAPI.Enums.ResultItemType.Information);
            }
        }
    }
}
