/*
 * Builds the models that describe a parameter to be added: a plain project or family parameter, or
 * one taken from a definition in a shared parameter file. For a shared project parameter it looks
 * for a SharedParameterElement with the same GUID. When one exists, it copies that element's id,
 * its group-variance flag, whether it is bound per instance or per type, its bound categories and
 * its group from the document's parameter bindings. Otherwise the model defaults to an instance
 * parameter with no categories and a group guessed from the data type. DataType and Group are
 * picked by matching against the caller's lists, so a value missing from those lists leaves the
 * property null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using RenbeRia.Utils;
using dalnoRex.Extensions;
using dalnoRex.Models;
using dalnoRex.Models.ParameterModels;
using dalnoRex.Models.ParameterModels.Create;

namespace dalnoRex.Services
{
    /// <summary>
    /// Добавление параметров из файла общих параметров
    /// </summary>
    public class ParameterFactory
    {
        /// <summary>
        /// Localized label read once in the constructor and used as CreationType for every
        /// shared-parameter model this instance builds.
        /// </summary>
        private readonly string _sharedTypeParameterName;

        /// <summary>Initializes a new instance of the <see cref="ParameterFactory"/> class.</summary>
        public ParameterFactory()
        {
            _sharedTypeParameterName = ModPlusAPI.Language.GetItem("t20");
        }

        /// <summary>
        /// Создание модели для дальнейшего добавления обычного параметра проекта
        /// </summary>
        public CreateProjectParameter CreateProjectCustomParameter() =>
            new CreateProjectParameter
            {
                IsShared = false,
                CreationType = ModPlusAPI.Language.GetItem("t70"),
                SpfGroupName = "–",
                CanSetDescription = true
            };

        /// <summary>
        /// Создание модели для дальнейшего добавления обычного параметра семейства
        /// </summary>
        public CreateFamilyParameter CreateFamilyParameter() =>
            new CreateFamilyParameter
            {
                IsShared = false,
                CreationType = ModPlusAPI.Language.GetItem("t22"),
                SpfGroupName = "–",
                CanSetDescription = true
            };

        /// <summary>
        /// Создание модели параметра проекта из спецификации
        /// </summary>
        /// <param name="definition">Спецификация с определением, которое нужно создать</param>
        /// <param name="sharedParameters">Список параметров модели, использующих общие параметры</param>
        /// <param name="parameterGroups">Список групп параметров</param>
        /// <param name="parameterDataTypes">Список типов данных</param>
        public CreateProjectParameter CreateProjectSharedParameter(
            SpfDefinition definition,
            List<SharedParameterElement> sharedParameters,
            List<ParameterGroupModel> parameterGroups,
            List<ParameterDataTypeModel> parameterDataTypes)
        {
            // Wraps the definition's data type so it can be compared through the same DataType
            // property that the items of parameterDataTypes expose.
            var definitionDataType = new ParameterDataTypeModel(definition.ExternalDefinition.GetDataType());
            // Matched by GUID rather than name; null when this shared parameter is not yet in the
            // model, and that null drives every default below.
            var existedParameter =
                sharedParameters.FirstOrDefault(i => i.GuidValue == definition.ExternalDefinition.GUID);

            // With no existing parameter, ExistInModelId is null, AllowVaryBetweenGroups is false
            // and IsCreateForInstance is true, because IsInstanceParameter returns true on null.
            var parameterModel = new CreateProjectParameter
            {
                Name = definition.Name,
                GuidString = definition.ExternalDefinition.GUID.ToString(),
                IsShared = true,
                SpfGroupName = definition.GroupName,
                CreationType = _sharedTypeParameterName,
                ExistInModelId = existedParameter?.Id,
                AllowVaryBetweenGroups = existedParameter?.GetDefinition().VariesAcrossGroups ?? false,
                IsCreateForInstance = IsInstanceParameter(existedParameter),
                ExternalDefinition = definition.ExternalDefinition,
                DataType = parameterDataTypes.FirstOrDefault(i => i.DataType == definitionDataType.DataType),
                Description = definition.ExternalDefinition.Description,
                CanSetDescription = false
            };

            // Every bindable built-in category together with its subcategories, used to turn
            // document Category objects into selectable category models.
            var builtInCategories = GetCategories();
            var valuableCategories = new List<RevitBuiltInCategory>();
            // Enumerates nothing when existedParameter is null. Bound categories with no bindable
            // counterpart are dropped, so the model may list fewer categories than the document
            // binding has.
            foreach (var category in GetParameterCategories(existedParameter))
            {
                var cat = builtInCategories.FirstOrDefault(i => category.Id.Is(i.SourceBuiltInCategory));
                if (cat == null)
                    continue;
                valuableCategories.Add(cat);
            }

            parameterModel.SetCategories(valuableCategories);

            // For a parameter already in the model, its current group is reused; if that group is
            // not in parameterGroups, the item whose TypeId is null or empty is used, and if
            // neither exists, Group stays null.
            if (existedParameter != null)
            {
                var existedParameterGroup = existedParameter.GetDefinition().GetGroupTypeId();
                parameterModel.Group =
                    parameterGroups.FirstOrDefault(i => i.ParameterGroup.TypeId == existedParameterGroup.TypeId) ??
                    parameterGroups.FirstOrDefault(i => string.IsNullOrEmpty(i.ParameterGroup.TypeId));
            }
            else
            {
                // For a parameter not yet in the model, the group is guessed from its data type,
                // with the same fallback to the empty-TypeId item.
                var guessedParameterGroup = parameterModel.ExternalDefinition.GetDataType().GuessParameterGroup();
                parameterModel.Group =
                    parameterGroups.FirstOrDefault(i => i.ParameterGroup.TypeId == guessedParameterGroup.TypeId) ??
                    parameterGroups.FirstOrDefault(i => string.IsNullOrEmpty(i.ParameterGroup.TypeId));
            }

            return parameterModel;
        }

        /// <summary>
        /// Создание модели параметра семейства из спецификации
        /// </summary>
        /// <param name="spfFile">Текущий файл общих параметров</param>
        /// <param name="definition">Спецификация определения</param>
        /// <param name="parameterGroups">Список групп параметров</param>
        /// <param name="parameterDataTypes">Список типов данных</param>
        public CreateFamilyParameter CreateFamilySharedParameter(
            SpfFile spfFile,
            SpfDefinition definition,
            List<ParameterGroupModel> parameterGroups,
            List<ParameterDataTypeModel> parameterDataTypes)
        {
            // Unlike the project variant, no lookup of existing model elements is done here, so no
            // id, categories or instance flag are set.
            var definitionDataType = new ParameterDataTypeModel(definition.ExternalDefinition.GetDataType());

            // SpfFile keeps only the file name of the source shared parameter file, not the file
            // object.
            var parameterModel = new CreateFamilyParameter
            {
                Name = definition.Name,
                GuidString = definition.ExternalDefinition.GUID.ToString(),
                SpfGroupName = definition.GroupName,
                CreationType = _sharedTypeParameterName,
                ExternalDefinition = definition.ExternalDefinition,
                IsShared = true,
                DataType = parameterDataTypes.FirstOrDefault(i => i.DataType == definitionDataType.DataType),
                SpfFile = spfFile.Filename,
                Description = definition.ExternalDefinition.Description,
                CanSetDescription = false
            };

            // The group is always guessed from the data type; when the guess is absent from
            // parameterGroups, the empty-TypeId item or null is used.
            var guessedParameterGroup = parameterModel.ExternalDefinition.GetDataType().GuessParameterGroup();
            parameterModel.Group =
                parameterGroups.FirstOrDefault(i => i.ParameterGroup.TypeId == guessedParameterGroup.TypeId) ??
                parameterGroups.FirstOrDefault(i => string.IsNullOrEmpty(i.ParameterGroup.TypeId));

            return parameterModel;
        }

        /// <summary>
        /// Получени модели категории данных
        /// </summary>
        public IEnumerable<ParameterDataTypeModel> GetParameterDataTypeModels() => RevitTypesGuessExtensions
            .GetParameterDataTypes()
            .Select(i => new ParameterDataTypeModel(i))
            .OrderBy(t => t.DisplayName, new ModPlusAPI.IO.OrdinalStringComparer());

        /// <summary>
        /// Получени модели группы параметров
        /// </summary>
        public IEnumerable<ParameterGroupModel> GetParameterGroupModels(bool includeOther) => RevitTypesGuessExtensions
            .GetParameterGroups(includeOther)
            .Select(g => new ParameterGroupModel(g))
            .OrderBy(g => g.DisplayName, new ModPlusAPI.IO.OrdinalStringComparer());

        /// <summary>
        /// Получение полного списка категорий, которые можно выбирать
        /// </summary>
        private List<RevitBuiltInCategory> GetCategories() => new RevitBuiltInCategoryFactory()
            .GetBindableRevitBuiltInCategories()
            .SelectMany(c => c.GetMeAndSubCategories())
            .ToList();

        /// <summary>
        /// Получение полного списка категорий в котором координирует параметр
        /// </summary>
        private List<Category> GetParameterCategories(SharedParameterElement sharedParameterElement)
        {
            // Returned unchanged when there is no element or no matching binding, so callers
            // always get a list and never null.
            var result = new List<Category>();
            if (sharedParameterElement == null)
                return result;
            // Walks every binding in the element's document; entries are matched by definition
            // name, not GUID, and the first binding with an equal name decides the result.
            var bindingMapIterator = sharedParameterElement.Document.ParameterBindings.ForwardIterator();
            while (bindingMapIterator.MoveNext())
            {
                var definition = bindingMapIterator.Key;
                var elementBinding = bindingMapIterator.Current as ElementBinding;
                if (!sharedParameterElement.Name.Equals(definition.Name))
                    continue;
                // A name match whose value is not an ElementBinding is skipped, and the scan
                // continues to later entries.
                if (elementBinding == null)
                    continue;
                return elementBinding.Categories.OfType<Category>().ToList();
            }

            return result;
        }

        /// <summary>
        /// Является ли параметр параметром экземпляра?
        /// </summary>
        private bool IsInstanceParameter(SharedParameterElement sharedParameterElement)
        {
            // A parameter not in the model defaults to an instance parameter.
            if (sharedParameterElement == null)
                return true;
            var bindings = sharedParameterElement.Document.ParameterBindings;
            var bindingMapIterator = bindings.ForwardIterator();
            while (bindingMapIterator.MoveNext())
            {
                // Matched by name, as in GetParameterCategories; only the first binding with this
                // name is checked.
                if (bindingMapIterator.Key.Name != sharedParameterElement.Name)
                    continue;

                // Any binding that is not an InstanceBinding, such as a TypeBinding, yields false.
                return bindingMapIterator.Current is InstanceBinding;
            }

            // A parameter element that exists but has no binding with its name is also treated as
            // an instance parameter.
            return true;
        }
    }
}
