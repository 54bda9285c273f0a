using System;
using System.Collections.Generic;
using System.Linq;
using Renga;

namespace ModPlus.Helpers
{
    /// <summary>
    /// The extensions
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Получение объекта модели с учетом сборок, если объект не был найден в основной модели
        /// </summary>
        /// <param name="modelObjectCollection">Объекта модели</param>
        /// <param name="id">Id объекта модели</param>
        /// <param name="project">Проект Renga</param>
        /// <returns></returns>
        public static IModelObject TryGetModelObject(this IModelObjectCollection modelObjectCollection, int id, IProject project)
        {
            // The main model is searched first, and assemblies are searched only when the id is
            // not found there.
            var mdo = modelObjectCollection.GetById(id);
            if (mdo != null)
                return mdo;

            if (project.Assemblies != null)
            {
                var app = new ApplicationClass();
                // The first assembly model containing the id wins, and the method returns null if
                // none does.
                foreach (var assemblyId in app.GetAssemblyIds())
                {
                    if (project.Assemblies.GetById(assemblyId) is IModel assemblyModel)
                    {
                        mdo = assemblyModel.GetObjects().GetById(id);
                        if (mdo != null)
                            return mdo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Сборки в проекте (если есть)
        /// </summary>
        /// <param name="rengaApplication">Приложение Renga</param>
        /// <returns></returns>
        public static IEnumerable<int> GetAssemblyIds(this IApplication rengaApplication)
        {
            IProject project = rengaApplication.Project;
            // A project without assemblies yields nothing.
            if (project.Assemblies == null)
                yield break;

            for (int i = 0; i < project.Assemblies.Count; i++)
            {
                yield return project.Assemblies.GetByIndex(i).Id;
            }
        }

        /// <summary>
        /// Perform the filtering and finding of instances
        /// </summary>
        /// <param name="rengaApplication">Приложение Renga</param>
        public static IEnumerable<IModelObject> GetModelObjects(this IApplication rengaApplication)
        {
            // Enumeration is lazy, so the project is read only when the caller starts iterating.
            IProject project = rengaApplication.Project;

            var allObjects = project.Model.GetObjects();
            // Main model objects come first, followed by each assembly's objects in assembly
            // order.
            for (int i = 0; i < allObjects.Count; i++)
            {
                yield return allObjects.GetByIndex(i);
            }

            foreach (int assemblyId in GetAssemblyIds(rengaApplication))
            {
                var assembly = project.Assemblies.GetById(assemblyId);
                // Assemblies that are not IModel are skipped.
                if (assembly is IModel assemblyModel)
                {
                    var assemblyObjects = assemblyModel.GetObjects();
                    foreach (int id in assemblyObjects.GetIds())
                    {
                        yield return assemblyObjects.GetById(id);
                    }
                }
            }
        }

        /// <summary>
        /// Поиск объектов модели в текущем виде (план, спецификация, section и т.д.).
        /// </summary>
        /// <param name="rengaApplication">Приложение Renga</param>
        /// <returns>Объекты модели текущего вида</returns>
        public static IEnumerable<IModelObject> GetModelObjectsOfCurrentView(this IApplication rengaApplication)
        {
            var project = rengaApplication.Project;
            if (project is not null)
            {
                IModelObjectCollection objects = null;
                var activeView = rengaApplication.ActiveView;
                // Only a model view yields objects. Any other active view, or none, gives an empty
                // sequence.
                if (activeView is IModelView modelView)
                {
                    // The represented id is tried first as a drawing, then as an assembly. When
                    // neither is a model, the main model's objects are used.
                    var drawingEntity = project.Drawings2.GetById(modelView.RepresentedEntityId);
                    if (drawingEntity is IModel drawingModel)
                    {
                        objects = drawingModel.GetObjects();
                    }
                    else
                    {
                        var modelEntity = project.Assemblies?.GetById(modelView.RepresentedEntityId);
                        if (modelEntity is IModel assemblyModel)
                        {
                            objects = assemblyModel.GetObjects();
                        }
                        else
                        {
                            objects = project.Model.GetObjects();
                        }
                    }
                }

                if (objects is not null)
                {
                    for (int i = 0; i < objects.Count; i++)
                    {
                        yield return objects.GetByIndex(i);
                    }
                }
            }
        }

        /// <summary>
        /// Проверка, что Guid типа <see cref="IModelObject.ObjectType"/> соответствует одному из типов в коллекции
        /// </summary>
        /// <param name="modelObject">Объект модели</param>
        /// <param name="typeIds">Guid типов для проверки</param>
        public static bool IsAnyOf(this IModelObject modelObject, IEnumerable<Guid> typeIds) =>
            typeIds.Any(guid => modelObject.ObjectType == guid);
    }
}
