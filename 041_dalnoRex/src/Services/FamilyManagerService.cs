/*
 * Wraps the FamilyManager of a Revit family document so that UI code can list, create, rename and
 * delete family types, and can add, replace, regroup, rename, reorder, lock and remove family
 * parameters. It also sets parameter values and formulas and imports or exports size tables. Most
 * FM_ methods run a single change inside a named transaction through InvokeInTransaction, which
 * shows any failure in a dialog and returns false. RemoveParameter, RenameParameter, SetFormula,
 * SetIsLocked and the other unprefixed editors make the same changes without a transaction, so
 * their caller must already have one open. A new formula is first tried in a transaction that is
 * always rolled back. It is then applied, and every parameter whose formula refers to it, directly
 * or through other parameters, has its own formula set again. Several operations switch the
 * current family type or the shared parameter file for a while and restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Windows;
using ModPlusStyle;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using dalnoRex.Abstractions;
using dalnoRex.Enums;
using dalnoRex.Extensions;
using dalnoRex.Helpers;
using dalnoRex.Models;
using dalnoRex.Models.ParameterModels;
using dalnoRex.Models.ParameterModels.Create;
using dalnoRex.Models.ParameterModels.Editor;
using dalnoRex.ViewModels;
using dalnoRex.Views.Windows;

namespace dalnoRex.Services
{
    /// <summary>Реализация сервиса для работы в семействе</summary>
    public class FamilyManagerService
    {
        /// <summary>
        /// Size table manager cached by GetFamilySizeTableManager. Once it is non-null, every later
        /// size table call reuses the same instance for the life of this service.
        /// </summary>
        private FamilySizeTableManager _familySizeTableManager;
        /// <summary>Текущий документ</summary>
        public readonly Document Document;

        /// <summary>Все группы параметров текущей версии Revit</summary>
        public readonly List<ParameterGroupModel> ParameterGroups;
        
        /// <summary>
        /// The service is bound to one document for its lifetime. Every FamilyManager call below
        /// goes through this Document field.
        /// </summary>
        public FamilyManagerService(Document document)
        {
            Document = document;
            // The group list is built once, here, and the service keeps that snapshot for as long
            // as it lives.
            ParameterGroups = new ParameterFactory().GetParameterGroupModels(true).ToList();
        }

        /// <summary>Получить категорию семейства</summary>
        /// <returns></returns>
        public Category GetFamilyCategory()
        {
            // Reads the category from the document's owner family, so the service expects to be
            // given a family document.
            return Document.OwnerFamily.FamilyCategory;
        }

        /// <summary>Получить все типы семейства</summary>
        public IEnumerable<FamilyTypeWrapper> GetFamilyTypes()
        {
            // The query is deferred, so each enumeration reads the types again and creates new
            // wrapper objects. Types whose name is null or whitespace are dropped, so they never
            // reach the UI.
            return Document.FamilyManager.Types
                .OfType<FamilyType>()
                .Where(t =>
                    !string.IsNullOrWhiteSpace(
                        t.Name)) // для определения возникновения ошибки типа что то типа 0:1
                .Select(type => new FamilyTypeWrapper(type));
        }

        #region Family Manager

        /// <summary>Задать текущий тип</summary>
        /// <param name="types">Коллекция типов</param>
        public FamilyTypeWrapper GetCurrent(IEnumerable<FamilyTypeWrapper> types)
        {
            // Matching is by name only. The result is null when no wrapper has the current type's
            // name, for example when the current type's name is blank and GetFamilyTypes filtered
            // it out.
            return types.FirstOrDefault(type => type.Name == Document.FamilyManager.CurrentType.Name);
        }

        /// <summary>Получить все параметры семейства</summary>
        public IEnumerable<FamilyParameterWrapper> GetFamilyParameters()
        {
            // Each wrapper gets this service so it can call back into it. OrderBy is a stable
            // sort, so parameters with the same group order index keep the order in which
            // FamilyManager returned them.
            return Document.FamilyManager.GetParameters().Select(p => new FamilyParameterWrapper(p, this))
                .OrderBy(p => GroupOrderUtils.GetOrderIndex(p.GroupType));
        }

        /// <summary>Получить параметр семейства для параметра</summary>
        /// <param name="parameter">Системный параметр</param>
        /// <returns>Параметр семейства</returns>
        public FamilyParameter GetAssociatedFamilyParameter(Parameter parameter)
        {
            // Pass-through that finds the family parameter associated with an element parameter.
            // It has no transaction because nothing is changed.
            return Document.FamilyManager.GetAssociatedFamilyParameter(parameter);
        }
        
        /// <summary> Задать текущий тип</summary>
        /// <param name="familyType">Текущий тип для отображения</param>
        public bool FM_SetAsCurrent(FamilyTypeWrapper familyType)
        {
            // First throws when no type has the wrapper's name. InvokeInTransaction catches that
            // exception, shows it and returns false, so the current type stays as it was.
            return InvokeInTransaction(GetTransactionName("t59"), () =>
            {
                Document.FamilyManager.CurrentType = Document.FamilyManager.Types
                    .OfType<FamilyType>()
                    .First(t => t.Name == familyType.Name);
            });
        }
        
        /// <summary>Прочитать значение параметра из документа</summary>
        public void ReadParameterValue(FamilyParameterWrapper familyParameterWrapper, FamilyParameterValue value)
        {
            // Uses the storage type already stored on the wrapper instead of deriving it again
            // from the Revit parameter.
            ReadParameterValue(familyParameterWrapper.FamilyParameter, value, familyParameterWrapper.StorageType);
        }

        /// <summary> Чтение значения указанного параметра</summary>
        /// <param name="familyParameter">Параметр семейства</param>
        /// <param name="value"></param>
        public void ReadParameterValue(FamilyParameter familyParameter, IFamilyParameterValue value)
        {
            // The storage type is derived from both the Revit storage type and the definition's
            // data type, so the result can depend on the data type as well as on how the value is
            // stored.
            var storageType = familyParameter.StorageType.ToParameterStorageType(
                familyParameter.Definition.GetDataType());
            // Sends the value to the text-only private overload, which fills a single Value string
            // instead of typed fields.
            ReadParameterValue(familyParameter, value, storageType);
        }

        /// <summary>Создать новый типо-размер</summary>
        /// <param name="name">Назначаемое имя</param>
        /// <returns>Созданный тип-размер</returns>
        public FamilyTypeWrapper FM_CreateType(string name)
        {
            // Stays null when the transaction fails, because InvokeInTransaction swallows the
            // exception. Callers must check the result for null instead of relying on an
            // exception.
            FamilyTypeWrapper result = null;
            InvokeInTransaction(GetTransactionName("t60"), () =>
            {
                var type = Document.FamilyManager.NewType(name);
                result = new FamilyTypeWrapper(type);
            });

            return result;
        }
        
        /// <summary>Создать первый тип, если их нет вообще</summary>
        public void CreateTypeIfNoAny()
        {
            // Returns early when at least one FamilyType exists, so calling this again does
            // nothing once the family has a type.
            if (Document.FamilyManager.Types.OfType<FamilyType>().Any())
                return;
            // Uses its own transaction instead of InvokeInTransaction, so a failure here reaches
            // the caller as an exception instead of a dialog.
            using (var t = new Transaction(Document, GetTransactionName("t60")))
            {
                t.Start();

                // The new type takes the document title as its name and is made current at once.
                // The reads that use CurrentType therefore have a type to work with.
                var type = Document.FamilyManager.NewType(Document.Title);
                Document.FamilyManager.CurrentType = type;
                
                t.Commit();
            }
        }

        /// <summary>Удалить тип</summary>
        /// <param name="type">Удаляемый тип</param>
        public bool FM_RemoveType(FamilyTypeWrapper type)
        {
            return InvokeInTransaction(GetTransactionName("t61"), () =>
            {
                // DeleteCurrentType can only delete the current type, so the target is found by
                // name and made current first. Reversing these two steps would delete whichever
                // type happened to be current.
                Document.FamilyManager.CurrentType = Document.FamilyManager.Types
                    .OfType<FamilyType>()
                    .First(t => t.Name == type.Name);
                Document.FamilyManager.DeleteCurrentType();
            });
        }

        /// <summary>Изменить имя типа</summary>
        /// <param name="newName">Новое имя типа</param>
        public bool FM_RenameType(string newName)
        {
            // Renames whichever type is current at the moment of the call. Callers must make the
            // intended type current first, for example with FM_SetAsCurrent.
            return InvokeInTransaction(GetTransactionName("t62"), () =>
            {
                Document.FamilyManager.RenameCurrentType(newName);
            });
        }

        /// <summary>Создать параметр (общий или обычный) на основе промежуточного параметра</summary>
        /// <param name="sourceParameter">Промежуточный параметр</param>
        /// <param name="locked">Блокировать параметр</param>
        public FamilyParameter FM_ImportParameter(FamilyParameter sourceParameter, bool locked)
        {
            // GetInTransaction has no catch block, unlike InvokeInTransaction. Any failure in the
            // three creation paths below propagates to the caller, and the using block disposes
            // the transaction without committing it.
            return GetInTransaction(GetTransactionName("t183"), () =>
            {
                // Filled by one of three paths: a shared definition found in the current SPF file,
                // a shared definition built in a temporary SPF file, or a plain non-shared family
                // parameter.
                FamilyParameter familyParameter = null;
                // Параметр уже может существовать в текущем SPF файле если был прочитан из него
                if (sourceParameter.IsShared)
                {
                    ExternalDefinition externalDefinition = null;
                    var spfService = new SpfService();
                    // The definition is looked up by the source parameter's GUID. A match reuses
                    // the definition that already exists in the user's current shared parameter
                    // file.
                    var currentSpfFile = spfService.GetCurrentSpfFile();
                    if (currentSpfFile != null &&
                        currentSpfFile.GetDefinition(sourceParameter.GUID) is SpfDefinition definitionFromFile)
                    {
                        externalDefinition = definitionFromFile.ExternalDefinition;
                    }

                    // Если параметры не находятся в SPF файл - используем временно созданный конструктором SPF файл
                    if (externalDefinition == null)
                    {
                        var createParameterService = new CreateParameterService();
                        // AddParameter is called inside the callback, while the temporary SPF file
                        // is in effect. The external definition created there comes from that
                        // temporary file.
                        createParameterService.InvokeWithTemporarySpf(() =>
                        {
                            // The definition rebuilt from the source keeps its name, data type and
                            // GUID, so the imported parameter is still recognised as the same
                            // shared parameter.
                            externalDefinition = (ExternalDefinition)createParameterService
                                .CreateExternalDefinitionWithoutSpf(
                                    sourceParameter.Definition.Name,
                                    sourceParameter.Definition.GetDataType(),
                                    sourceParameter.GUID);
                            familyParameter = Document.FamilyManager.AddParameter(
                                externalDefinition,
                                sourceParameter.Definition.GetGroupTypeId(),
                                sourceParameter.IsInstance);
                        });
                    }
                    else
                    {
                        familyParameter = Document.FamilyManager.AddParameter(
                            externalDefinition,
                            sourceParameter.Definition.GetGroupTypeId(),
                            sourceParameter.IsInstance);
                    }
                }
                else
                {
                    // A non-shared source is recreated from name, group, data type and instance
                    // flag. Its values and formula are not copied.
                    familyParameter = Document.FamilyManager.AddParameter(
                        sourceParameter.Definition.Name,
                        sourceParameter.Definition.GetGroupTypeId(),
                        sourceParameter.Definition.GetDataType(),
                        sourceParameter.IsInstance);
                }

                // Locking is applied only when the parameter is lockable, so the locked argument
                // is ignored for parameters that cannot be locked.
                if (Document.FamilyManager.IsParameterLockable(familyParameter))
                    Document.FamilyManager.SetParameterLocked(familyParameter, locked);

                return familyParameter;
            });
        }

        /// <summary>Изменить имя существующего параметра семейства</summary>
        /// <param name="parameter">Параметр</param>
        /// <param name="newName">Новое имя</param>
        public bool FM_RenameParameter(FamilyParameter parameter, string newName)
        {
            // The transaction name records both names, for example the localized prefix followed
            // by ": Width -> Depth", so the undo list shows what was renamed.
            return InvokeInTransaction(Language.GetItem("t16") + ": " + parameter.Definition.Name + " -> " + newName,
                () =>
                {
                    Document.FamilyManager.RenameParameter(parameter, newName);
                });
        }
        
        /// <summary>Создать дакопию параметра с указанным именем</summary>
        /// <param name="parameter">Копируемый параметр</param>
        /// <param name="duplicateName">Имя копии</param>
        /// <returns></returns>
        public bool FM_DuplicateParameter(FamilyParameter parameter, string duplicateName)
        {
            return InvokeInTransaction(Language.GetItem("t177") + ": " + parameter.Definition.Name,
                () =>
                {
                    // The copy takes the source's group, data type and instance/type setting under
                    // the new name. It is always created as a non-shared parameter, even when the
                    // source is shared.
                    var copy = Document.FamilyManager.AddParameter(
                        duplicateName, 
                        parameter.Definition.GetGroupTypeId(),
                        parameter.Definition.GetDataType(),
                        parameter.IsInstance);
                    
                    // The formula is copied as text. This must happen before the value copy below,
                    // because a formula-driven copy skips that step.
                    if (!string.IsNullOrEmpty(parameter.Formula))
                        Document.FamilyManager.SetFormula(copy, parameter.Formula);
                    
                    // Mirrors the source's lock state, but only when the new copy can be locked at
                    // all.
                    if (Document.FamilyManager.IsParameterLockable(copy))
                        Document.FamilyManager.SetParameterLocked(copy, Document.FamilyManager.IsParameterLocked(parameter));
                    
                    // Per-type values are copied only when no formula drives the copy. Otherwise
                    // the formula already determines the value in every type.
                    if (!copy.IsDeterminedByFormula)
                    {
                        // The current type is saved here and restored in the finally block,
                        // because the loop below switches it once per type.
                        var currentType = Document.FamilyManager.CurrentType;
                        try
                        {
                            foreach (var type in Document.FamilyManager.Types.OfType<FamilyType>())
                            {
                                // Family values are stored per type, so each type is made current
                                // before its value is read and written.
                                Document.FamilyManager.CurrentType = type;
                                
                                // Types in which the source has no value are skipped, so the copy
                                // keeps its default value in those types.
                                if (!Document.FamilyManager.CurrentType.HasValue(parameter))
                                {
                                    continue;
                                }
                                
                                // Integers, strings and element ids are copied as raw values.
                                // Doubles go through the display string, so the value passes
                                // through the document's unit formatting on its way to the copy.
                                if (parameter.StorageType == StorageType.Integer)
                                    Document.FamilyManager.Set(copy, Document.FamilyManager.CurrentType.AsInteger(parameter).Value);
                                else if (parameter.StorageType == StorageType.Double)
                                    Document.FamilyManager.SetValueString(copy, Document.FamilyManager.CurrentType.AsValueString(parameter));
                                else if (parameter.StorageType == StorageType.String)
                                    Document.FamilyManager.Set(copy, Document.FamilyManager.CurrentType.AsString(parameter));
                                else if (parameter.StorageType == StorageType.ElementId)
                                    Document.FamilyManager.Set(copy, Document.FamilyManager.CurrentType.AsElementId(parameter));
                            }
                        }
                        finally
                        {
                            Document.FamilyManager.CurrentType = currentType;
                        }
                    }
                });
        }

        /// <summary>Назначить параметру значение свойства 'Описание'</summary>
        /// <param name="parameter"></param>
        /// <param name="description"></param>
        public bool FM_SetDescription(FamilyParameter parameter, string description)
        {
            // The transaction name carries the parameter name so the undo entry identifies which
            // parameter's description changed.
            return InvokeInTransaction(Language.GetItem("t172") + ": " + parameter.Definition.Name,
                () => { Document.FamilyManager.SetDescription(parameter, description); });
        }

        /// <summary>Удалить параметр семейства</summary>
        /// <param name="parameter">Удаляемый параметр</param>
        public bool FM_RemoveParameter(FamilyParameter parameter)
        {
            // Removes the parameter without checking whether formulas or other parameters still
            // refer to it.
            return InvokeInTransaction(GetTransactionName("t63"), () =>
            {
                Document.FamilyManager.RemoveParameter(parameter);
            });
        }

        /// <summary>Заменить параметр параметром семейства</summary>
        /// <param name="parameter">Заменяемый параметр</param>
        public bool FM_ReplaceParameter(FamilyParameter parameter)
        {
            // Transactional wrapper. The replacement parameter is discarded, and only success or
            // failure is reported.
            return InvokeInTransaction(GetTransactionName("t64"), () => { ReplaceParameterInternal(parameter); });
        }

        /// <summary>Заменить параметр параметром семейства</summary>
        /// <param name="parameter">Заменяемый параметр</param>
        public FamilyParameter ReplaceParameter(FamilyParameter parameter)
        {
            // Same replacement without a transaction. The caller must have a transaction open, and
            // gets back the new parameter or null.
            return ReplaceParameterInternal(parameter);
        }

        /// <summary>Заменить параметр параметром семейства</summary>
        /// <param name="parameter">Заменяемый параметр</param>
        /// <param name="externalDefinition">Другой параметр</param>
        /// <param name="spfFileName">Имя файла общих параметров</param>
        public bool FM_ReplaceParameter(FamilyParameter parameter, ExternalDefinition externalDefinition,
            string spfFileName)
        {
            // Transactional wrapper for replacing a parameter with a shared definition. Any
            // exception, including a name clash, is shown in a dialog and false is returned.
            return InvokeInTransaction(GetTransactionName("t64"),
                () => ReplaceParameterInternal(parameter, externalDefinition, spfFileName));
        }

        /// <summary>Заменить параметр параметром семейства</summary>
        /// <param name="parameter">Заменяемый параметр</param>
        /// <param name="externalDefinition">Другой параметр</param>
        /// <param name="spfFileName">Имя файла общих параметров</param>
        public FamilyParameter ReplaceParameter(FamilyParameter parameter, ExternalDefinition externalDefinition,
            string spfFileName)
        {
            // Non-transactional form that returns the replacement parameter. A name clash reaches
            // the caller as an exception.
            return ReplaceParameterInternal(parameter, externalDefinition, spfFileName);
        }

        /// <summary>Изменить группу параметра</summary>
        /// <param name="parameter">Параметр</param>
        /// <param name="group">Группа</param>
        public bool FM_ChangeParameterGroup(FamilyParameter parameter, ParameterGroupModel group)
        {
            // Transactional wrapper around the two-step replacement that moves a parameter into
            // another group.
            return InvokeInTransaction(GetTransactionName("t10"), () => { ChangeParameterGroupInternal(parameter, group); });
        }

        /// <summary>Изменить группу параметра</summary>
        /// <param name="parameter">Параметр</param>
        /// <param name="group">Группа</param>
        public FamilyParameter ChangeParameterGroup(FamilyParameter parameter, ParameterGroupModel group)
        {
            // Non-transactional form. It returns the parameter object that exists after
            // regrouping, because the original object is replaced along the way.
            return ChangeParameterGroupInternal(parameter, group);
        }

        /// <summary>Сортировка параметров семейства</summary>
        /// <param name="parameters">Новая коллекция параметров семейства</param>
        public bool FM_ReorderParameters(IList<FamilyParameter> parameters)
        {
            // The list gives the new order. Its contents are passed straight to
            // FamilyManager.ReorderParameters inside a transaction.
            return InvokeInTransaction(Language.GetItem("t178"), () =>
            {
                Document.FamilyManager.ReorderParameters(parameters);
            });
        }

        /// <summary>Удалить параметр семейства</summary>
        /// <param name="parameter">Параметр семейства</param>
        /// <remarks>После переименования - заново считываются параметры Revit</remarks>
        public void RemoveParameter(FamilyParameter parameter)
        {
            // No transaction is opened here, so the caller must already be inside one.
            Document.FamilyManager.RemoveParameter(parameter);
        }

        /// <summary> Переименовывает параметр семейства</summary>
        /// <param name="parameter">Параметр семейства</param>
        /// <param name="name">Имя, на которое следует изменить</param>
        /// <remarks>После переименования - заново считываются параметры Revit</remarks>
        public void RenameParameter(FamilyParameter parameter, string name)
        {
            // No transaction is opened here, so the caller must already be inside one.
            Document.FamilyManager.RenameParameter(parameter, name);
        }

        /// <summary>Установка формулы для параметра семейства</summary>
        /// <param name="parameter">Параметр семейства</param>
        /// <param name="formula">Новая формула</param>
        /// <param name="error">Ошибка</param>
        /// <remarks>После установки формулы - проверяется сделан ли параметр зависимым от других параметров и если да, то назначается им та же формула </remarks>
        public bool TrySetFormula(FamilyParameter parameter, string formula, out string error)
        {
            // An empty string is turned into null, which clears the formula. For example,
            // TrySetFormula(p, "", out e) skips validation, clears p's formula, and returns true
            // with e set to an empty string.
            if (formula == string.Empty)
                formula = null;

            try
            {
                // Validation applies the formula in a rolled-back transaction and returns the
                // error text. An empty result means the formula was accepted.
                error = string.IsNullOrEmpty(formula) ? string.Empty : ValidateFormula(parameter, formula);

                if (string.IsNullOrEmpty(error))
                {
                    // This transaction is not opened until validation has passed. An invalid
                    // formula therefore leaves the document and its undo list unchanged.
                    using (var t = new Transaction(Document, GetTransactionName("t65")))
                    {
                        t.Start();
                        // Sets the formula and then sets again the formula of every parameter that
                        // depends on this one, all inside the same transaction.
                        SetFormulaWithDependants(parameter, formula);
                        t.Commit();
                        return true;
                    }
                }

                // Reached only when validation produced an error. The out error holds the
                // validation message.
                return false;
            }
            catch (Exception exception)
            {
                // Catches failures that occur outside validation, such as failures in
                // SetFormulaWithDependants or the commit, and turns them into an error message and
                // false.
                error = exception.Message;
                return false;
            }
        }
        
        /// <summary>Установка формулы для параметра семейства</summary>
        /// <param name="parameter">Параметр семейства</param>
        /// <param name="formula">Новая формула</param>
        /// <remarks>После установки формулы - проверяется сделан ли параметр зависимым от других параметров и если да, то назначается им та же формула </remarks>
        public void SetFormula(FamilyParameter parameter, string formula)
        {
            // Same empty-to-null handling as TrySetFormula, but with no validation and no
            // transaction. Invalid formulas throw to the caller.
            if (formula == string.Empty)
                formula = null;
            SetFormulaWithDependants(parameter, formula);
        }

        /// <summary>Вычисление результата введенной формулы</summary>
        /// <param name="parameter">Параметр семейства</param>
        /// <param name="formula">Формула</param>
        public string EvaluateFormula(FamilyParameter parameter, string formula, out string error)
        {
            try
            {
                // An empty formula is not validated and goes straight to evaluation. Otherwise
                // evaluation runs only when validation returned no error.
                error = string.IsNullOrEmpty(formula) ? string.Empty : ValidateFormula(parameter, formula);
                // When validation fails, the result is an empty string and the reason is in error.
                return string.IsNullOrEmpty(error) ? EvaluateFormula(parameter, formula) : string.Empty;
            }
            catch (Exception exception)
            {
                // Exceptions from validation or evaluation end up as the error text, with an empty
                // result.
                error = exception.Message;
                return string.Empty;
            }
        }

        /// <summary>Установка значения для определенного параметра в документе</summary>
        /// <param name="parameter">Параметр в «строке» таблицы значений для ручной редакции</param>
        /// <returns></returns>
        public bool FM_SetParameterValue(FamilyParameterWrapper parameter)
        {
            return InvokeInTransaction(GetTransactionName("t66"), () =>
            {
                // Read-only values are skipped inside the transaction. The method still returns
                // true because nothing failed.
                if (parameter.Value.IsReadOnly)
                    return;
                // Yes/no values are stored as integers, so true becomes 1 and false becomes 0.
                if (parameter.StorageType == ParameterStorageType.Boolean)
                    Document.FamilyManager.Set(parameter.FamilyParameter, parameter.Value.BooleanValue ? 1 : 0);
                else if (parameter.StorageType == ParameterStorageType.Integer)
                    Document.FamilyManager.Set(parameter.FamilyParameter, parameter.Value.IntegerValue);
                else if (parameter.StorageType == ParameterStorageType.String | parameter.StorageType ==
                         ParameterStorageType.ElementId)
                    Document.FamilyManager.Set(parameter.FamilyParameter, parameter.Value.StringValue);
                else if (parameter.StorageType == ParameterStorageType.Double)
                    Document.FamilyManager.SetValueString(parameter.FamilyParameter,
                        parameter.Value.DoubleValue.ToString(CultureInfo.CurrentCulture));
                else throw new NotSupportedException($"Not supported data type {parameter.StorageType}");
            });
        }
        
        /// <summary>Установка значения указанному параметру во всех типоразмерах семейства</summary>
        /// <param name="familyParameter">Укзанный параметр</param>
        /// <param name="value">Устанавливаемое значение</param>
        public void SetParameterValueInAllTypes(FamilyParameter familyParameter, string value)
        {
            // One transaction covers every type. An exception in any type leaves the transaction
            // uncommitted, so no type keeps the new value.
            using (Transaction t = new Transaction(Document, GetTransactionName("t66")))
            {
                t.Start();

                foreach (FamilyType type in Document.FamilyManager.Types)
                {
                    // Each type is made current before Set, because FamilyManager writes values
                    // into the current type. The type that was current before the call is not
                    // restored afterwards.
                    Document.FamilyManager.CurrentType = type;

                    if (familyParameter.StorageType == StorageType.String)
                    {
                        Document.FamilyManager.Set(familyParameter, value);
                    }
                    else if (familyParameter.StorageType == StorageType.Integer)
                    {
                        // int.TryParse uses the current culture. Text such as "3.5" fails to parse
                        // and raises a localized exception that names the value.
                        if (int.TryParse(value, out var intValue))
                            Document.FamilyManager.Set(familyParameter, intValue);
                        else throw new Exception(string.Format(Language.GetItem("err16"), value));
                    }
                    else if (familyParameter.StorageType == StorageType.Double)
                    {
                        try
                        {
                            // First attempt with the text as given.
                            Document.FamilyManager.SetValueString(familyParameter, value);
                        }
                        catch
                        {
                            // Костыль под другие запятые в зависимости от региональных настроек
                            value = value.Contains(",") ? value.Replace(",", ".") : value.Replace(".", ",");
                            Document.FamilyManager.SetValueString(familyParameter, value);
                        }
                    }
                    else
                    {
                        // Any other storage type, such as ElementId, aborts the whole operation.
                        throw new NotSupportedException(string.Format(Language.GetItem("err17"), familyParameter.StorageType));
                    }
                }

                t.Commit();
            }
        }

        /// <summary>Проверка блокируется ли параметр</summary>
        /// <param name="familyParameter">Параметр</param>
        /// <returns></returns>
        public bool IsParameterLockable(FamilyParameter familyParameter)
        {
            // Read-only query, so no transaction is needed.
            return Document.FamilyManager.IsParameterLockable(familyParameter);
        }

        /// <summary>Проверка заблокирован ли параметр от изменений в документах проекта</summary>
        /// <param name="familyParameter">Параметр</param>
        /// <returns></returns>
        public bool IsParameterLocked(FamilyParameter familyParameter)
        {
            // Read-only query, so no transaction is needed.
            return Document.FamilyManager.IsParameterLocked(familyParameter);
        }

        /// <summary>Заблокировать параметр</summary>
        /// <param name="parameter">Параметр</param>
        /// <param name="isLocked">Заблокировать/разблокировать параметр</param>
        public bool FM_SetIsLocked(FamilyParameter parameter, bool isLocked)
        {
            return InvokeInTransaction(GetTransactionName("t67"), () =>
            {
                // Unlike FM_ImportParameter, this does not check IsParameterLockable first. Any
                // exception from Revit is shown by InvokeInTransaction.
                Document.FamilyManager.SetParameterLocked(parameter, isLocked);
            });
        }

        public void SetIsLocked(FamilyParameter parameter, bool isLocked)
        {
            // No transaction is opened here, so the caller must already be inside one.
            Document.FamilyManager.SetParameterLocked(parameter, isLocked);
        }

        /// <summary>Задать параметру Экземпляр/Тип</summary>
        /// <param name="parameter">Параметр</param>
        /// <param name="instanceOrType">Экземпляр/Тип</param>
        public bool FM_SetIsInstanceOrType(FamilyParameter parameter, InstanceOrType instanceOrType)
        {
            try
            {
                // Uses its own transaction and catch blocks instead of InvokeInTransaction, so it
                // can replace one specific Revit message with a localized one.
                using (Transaction t = new Transaction(Document, GetTransactionName("t68")))
                {
                    t.Start();

                    if (instanceOrType == InstanceOrType.Instance)
                        Document.FamilyManager.MakeInstance(parameter);
                    else
                        Document.FamilyManager.MakeType(parameter);

                    t.Commit();

                    return true;
                }
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
            {
                // The expected text is built from the enum name, so it reads "Instance Parameters
                // can't be used in Type Parameter formulas." Only an exact match gets the
                // localized message, and any other text is shown as it is.
                if (e.Message == $"{InstanceOrType.Instance} Parameters can't be used in Type Parameter formulas.")
                    MessageBox.Show(Language.GetItem("err18"), MessageBoxIcon.Error);
                else MessageBox.Show(e.Message, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception exception)
            {
                // Any other exception type goes to the detailed exception window. The method
                // returns false.
                ExceptionBox.ShowInExceptionBox(exception);
                return false;
            }
        }

        /// <summary>Задать параметру Экземпляр/Тип</summary>
        /// <param name="parameter">Параметр</param>
        /// <param name="instanceOrType">Экземпляр/Тип</param>
        public void SetIsInstanceOrType(FamilyParameter parameter, InstanceOrType instanceOrType)
        {
            // Non-transactional form that throws to the caller instead of showing a dialog.
            try
            {
                if (instanceOrType == InstanceOrType.Instance)
                    Document.FamilyManager.MakeInstance(parameter);
                else
                    Document.FamilyManager.MakeType(parameter);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
            {
                // The known Revit message is turned into a localized plain Exception. Any other
                // InvalidOperationException is rethrown unchanged by throw;.
                if (e.Message == $"{InstanceOrType.Instance} Parameters can't be used in Type Parameter formulas.")
                    throw new Exception(Language.GetItem("err18"));
                throw;
            }
        }

        /// <summary>Создание параметров в семействе</summary>
        /// <param name="parameter">Создаваемый параметр</param>
        /// <param name="familyParameter"></param>
        /// <param name="error"></param>
        public bool TryCreateParameter(CreateFamilyParameter parameter, out FamilyParameter familyParameter, out string error)
        {
            try
            {
                // The parameter name is added to the transaction name so the undo entry identifies
                // what was created.
                using (Transaction t = new Transaction(Document, GetTransactionName("t69") + ": " + parameter.Name))
                {
                    t.Start();

                    if (parameter.IsShared)
                    {
                        // The application-wide shared parameter file is switched to the
                        // parameter's own file for AddParameter and always restored in finally,
                        // even when AddParameter throws.
                        var defaultSpfFile = Document.Application.SharedParametersFilename;
                        try
                        {
                            Document.Application.SharedParametersFilename = parameter.SpfFile;
                            familyParameter = Document.FamilyManager.AddParameter(
                                parameter.ExternalDefinition,
                                parameter.Group.ParameterGroup,
                                parameter.IsCreateForInstance);
                        }
                        finally
                        {
                            Document.Application.SharedParametersFilename = defaultSpfFile;
                        }
                    }
                    else
                    {
                        // Non-shared creation uses the chosen name, group, data type and instance
                        // flag.
                        familyParameter = Document.FamilyManager.AddParameter(
                            parameter.Name,
                            parameter.Group.ParameterGroup,
                            parameter.DataType.DataType,
                            parameter.IsCreateForInstance);
                        
                        // A description is set only for non-shared parameters. On the shared path,
                        // parameter.Description is not used.
                        if (!string.IsNullOrEmpty(parameter.Description))
                            Document.FamilyManager.SetDescription(familyParameter, parameter.Description);
                    }

                    if (parameter.ReportParameter)
                    {
                        try
                        {
                            // Any failure to make the parameter reporting is rethrown with a
                            // localized prefix. The outer catch then returns false, and the
                            // transaction is disposed without commit, so the new parameter is not
                            // kept.
                            Document.FamilyManager.MakeReporting(familyParameter);
                        }
                        catch (Exception e)
                        {
                            throw new Exception(Language.GetItem("err50") + " " + e.Message);
                        }
                    }

                    t.Commit();

                    error = string.Empty;

                    // True when AddParameter returned a parameter. On every path both out values
                    // are assigned before the method returns.
                    return familyParameter != null;
                }
            }
            catch (Exception exception)
            {
                error = exception.Message;
                familyParameter = null;
                return false;
            }
        }

        /// <summary>Получить имена таблиц размеров в текущем документе</summary>
        public IList<string> GetSizeTableNames()
        {
            // Passes false, so listing never creates a size table manager. When none exists, the
            // result is an empty list.
            return GetFamilySizeTableManager(false)?.GetAllSizeTableNames() ?? new List<string>();
        }

        /// <summary>Экспорт таблицы размеров в указанный файл</summary>
        /// <param name="sizeTableName">Имя таблицы размеров</param>
        /// <param name="filePath">Файл, в который необходимо экспортировать таблицу</param>
        public bool ExportSizeTable(string sizeTableName, string filePath)
        {
            // Passes false, so export uses only an existing manager and never creates one.
            return GetFamilySizeTableManager(false).ExportSizeTable(sizeTableName, filePath);
        }

        /// <summary>Загружает размерную таблицу из текстового файла, для использования в текущем активном документе.</summary>
        /// <param name="filePath">Файл, из которого необходимо импортировать размер.</param>
        public string ImportSizeTable(string filePath)
        {
            try
            {
                // Passes true, so a manager is created when the family has none. If creation
                // fails, the InvalidOperationException is caught below.
                var fsManager = GetFamilySizeTableManager(true);
                // The same error info object is passed to both import attempts. The switch below
                // reads it after the second attempt.
                var keepUserInfo = new FamilySizeTableErrorInfo();
                var importedOk = fsManager.ImportSizeTable(Document, filePath, keepUserInfo);

                if (importedOk)
                    return string.Empty;

                // On the first failure, known misspelled unit tokens are rewritten in the file on
                // disk. The import is then tried once more.
                TryFixSizeTable(filePath);
                
                // Снова попытаться импортировать
                importedOk = fsManager.ImportSizeTable(Document, filePath, keepUserInfo);

                if (importedOk)
                    return string.Empty;
                
                string errMessage;
                // Turns the reported error type into a localized detail. InvalidColumnDataType
                // also reports the index of the column that failed.
                switch (keepUserInfo.FamilySizeTableErrorType)
                {
                    case FamilySizeTableErrorType.InvalidUnknown:
                        errMessage = Language.GetItem("err47");
                        break;
                    case FamilySizeTableErrorType.TableDoesNotExist:
                        errMessage = string.Format(Language.GetItem("err41"), filePath);
                        break;
                    case FamilySizeTableErrorType.CannotOpenFile:
                        errMessage = string.Format(Language.GetItem("err42"), filePath);
                        break;
                    case FamilySizeTableErrorType.InvalidFileFormat:
                        errMessage = string.Format(Language.GetItem("err43"), filePath);
                        break;
                    case FamilySizeTableErrorType.InvalidHeaderRow:
                        errMessage = Language.GetItem("err44");
                        break;
                    case FamilySizeTableErrorType.InvalidColumnDataType:
                        errMessage = string.Format(Language.GetItem("err45"), keepUserInfo.InvalidColumnIndex);
                        break;
                    case FamilySizeTableErrorType.CannotSetParameter:
                        errMessage = Language.GetItem("err46");
                        break;
                    default:
                        errMessage = string.Empty;
                        break;
                }
                
                // Prefixed with the file name without folder or extension, for example "Doors" for
                // "Doors.csv". The default case leaves only this prefix.
                return string.Format(Language.GetItem("err40"), Path.GetFileNameWithoutExtension(filePath)) + " " +
                       errMessage;
            }
            catch (InvalidOperationException ex)
            {
                // Catches System.InvalidOperationException, which GetFamilySizeTableManager throws
                // when it cannot create a manager. The message is returned as the error text.
                return ex.Message;
            }
        }

        /// <summary>Попытка исправления проблем в файле размерной таблицы</summary>
        /// <param name="filePath">Путь к файлу размерной таблицы</param>
        private void TryFixSizeTable(string filePath)
        {
            // The whole file is read into memory. Each Replace swaps one complete
            // "##category##unit" token for another, and text without these tokens passes through
            // unchanged.
            var text = File.ReadAllText(filePath);

            // Опечатка в единице измерения HVAC_THERMAL_RESISTANCE в ревит 2023 и 2024
            text = text.Replace("number##feet", "number##general");
            
            // Опечатка в ревит 2023 и 2024
            text = text.Replace(
                "##mass_per_unit_area##pounds_mass_per_square_meter", 
                "##mass_per_unit_area##kilograms_per_square_meter");
            
            // Опечатка в ревит 2023 и 2024
            text = text.Replace(
                "##mass_per_unit_length##kilograms_mass_per_meter",
                "##mass_per_unit_length##kilograms_per_meter");
            
            // Опечатка в ревит 2023 и 2024
            text = text.Replace(
                "##hvac_airflow_divided_by_cooling_load##liters_per_second_kilowatts",
                "##hvac_airflow_divided_by_cooling_load##liters_per_second_kilowatt");
            
            // Опечатка в ревит 2023 и 2024
            text = text.Replace(
                "##hvac_area_divided_by_cooling_load##cubic_square_meters_per_kilowatts",
                "##hvac_area_divided_by_cooling_load##square_meters_per_kilowatt");
            
            // Опечатка в ревит 2023 и 2024
            text = text.Replace(
                "##hvac_area_divided_by_heating_load##cubic_square_meters_per_kilowatts",
                "##hvac_area_divided_by_heating_load##square_meters_per_kilowatt");
            
            // Опечатка в ревит 2023 и 2024
            text = text.Replace(
                "##hvac_specific_heat##jjoules_per_gram_celsius",
                "##hvac_specific_heat##joules_per_gram_degree_celsius");
            
            // Опечатка в ревит 2023 и 2024 
            text = text.Replace(
                "##hvac_thermal_resistance##square_meter_kelvin_per_watt", 
                "##hvac_thermal_resistance##square_meter_kelvins_per_watt");
            
            // The user's file is overwritten in place. File.WriteAllText writes UTF-8 without a
            // byte order mark, so the file's original encoding can change.
            File.WriteAllText(filePath, text);
        }
        
        /// <summary>Редактирование формулы текущего параметра</summary>
        /// <param name="familyParameter">Параметр в семействе</param>
        /// <param name="win">Владелец окна</param>
        /// <param name="newFormula">Новое значение формулы</param>
        public bool EditFormula(FamilyParameter familyParameter, ModPlusWindow win, out string newFormula)
        {
            // The dialog is owned by the caller's window. Its theme follows that window's dark or
            // light setting.
            var view = new EditFormulaWindow() { Owner = win };
            var context = new EditFormulaContext(this, familyParameter, null, ThemeManager.GetTheme(win.Resources).IsDark);
            view.DataContext = context;
            
            // The formula is applied only when the dialog closes with a true result. Cancelling
            // returns false with an empty formula.
            if (view.ShowDialog().GetValueOrDefault())
            {
                // Goes through TrySetFormula, so the edited formula is validated and its
                // dependants are updated in one transaction.
                if (TrySetFormula(familyParameter, context.Formula, out var error))
                {
                    newFormula = context.Formula;
                    return true;
                }

                // Shows the validation or apply error. The method then falls through to return
                // false and an empty formula.
                MessageBox.Show($"{Language.GetItem("err19")}. {Language.GetCommonItem("error")}: {error}",
                    icon: MessageBoxIcon.Error);
            }

            newFormula = string.Empty;
            return false;
        }

        /// <summary>Редактирование формулы при создании и добавлении временных параметров</summary>
        /// <param name="newParameters">Создаваемые параметры</param>
        /// <param name="newEditParameter">Параметр, для которого созается/редактируется формула</param>
        /// <param name="win">Владелец окна</param>
        /// <param name="newFormula">Новое значение формулы</param>
        public bool EditFormulaWithCreateTemporaryParameters(
            IList<CreateFamilyParameter> newParameters,
            CreateFamilyParameter newEditParameter,
            ModPlusWindow win,
            out string newFormula)
        {
            // This transaction is always rolled back in the finally block. Parameters added here
            // exist only while the formula editor is open, so the editor can refer to names that
            // are not yet in the family.
            using (Transaction t = new Transaction(Document, "Create parameters"))
            {
                t.Start();

                try
                {
                    var isDark = ThemeManager.GetTheme(win.Resources).IsDark;
                    var title = Document.Title;

                    var creatingOk = true;

                    FamilyParameter familyParameter = null;
                    string errorParameter = string.Empty;
                    var error = string.Empty;
                    // Snapshot taken before any parameters are added, so a name is matched only
                    // against parameters that were already in the family.
                    var existFamilyParameters = Document.FamilyManager.Parameters.OfType<FamilyParameter>().ToList();
                    foreach (var parameter in newParameters)
                    {
                        try
                        {
                            var familyParameterExist = existFamilyParameters.FirstOrDefault(p =>
                                p.Definition.Name == parameter.Name);
                            // A new parameter whose name already exists is not created again. If
                            // it is the one being edited, the existing family parameter is used
                            // for the editor.
                            if (familyParameterExist != null)
                            {
                                if (parameter == newEditParameter) familyParameter = familyParameterExist;
                                continue;
                            }

                            FamilyParameter newFamilyParameter;
                            if (parameter.IsShared)
                            {
                                newFamilyParameter = Document.FamilyManager.AddParameter(
                                    parameter.ExternalDefinition, 
                                    parameter.Group.ParameterGroup, 
                                    parameter.IsCreateForInstance);
                            }
                            else
                            {
                                newFamilyParameter = Document.FamilyManager.AddParameter(parameter.Name,
                                    parameter.Group.ParameterGroup,
                                    parameter.DataType.DataType,
                                    parameter.IsCreateForInstance);
                            }

                            // A null result or an exception stops the loop at the first failing
                            // parameter and records its name. Later parameters are not created.
                            if (newFamilyParameter == null)
                            {
                                creatingOk = false;
                                errorParameter = parameter.Name;
                                break;
                            }

                            if (parameter == newEditParameter) familyParameter = newFamilyParameter;
                        }
                        catch (Exception exception)
                        {
                            creatingOk = false;
                            error = exception.Message;
                            errorParameter = parameter.Name;
                            break;
                        }
                    }

                    EditFormulaContext context;
                    if (creatingOk)
                    {
                        // When creation succeeds, the editor works on the temporary family
                        // parameter. IsEnabledAcceptWithErrors allows the user to accept a formula
                        // that still reports errors.
                        context = new EditFormulaContext(this, familyParameter, title, isDark)
                        {
                            Formula = newEditParameter.Value.Formula,
                            IsEnabledAcceptWithErrors = true
                        };
                    }
                    else
                    {
                        // On failure the user is told which parameter could not be created, with
                        // the exception text when there is one. The editor then opens in a
                        // name-list mode.
                        var message = string.Format(Language.GetItem("err20"), errorParameter, title);
                        var errorMessageDescription = string.IsNullOrEmpty(error)
                            ? $"{message}.{Environment.NewLine}{Language.GetItem("msg28")}"
                            : $"{message}. {Language.GetCommonItem("error")}: {error}.{Environment.NewLine}{Language.GetItem("msg28")}";
                        MessageBox.Show(errorMessageDescription);
                        // Name-list mode offers all existing parameters plus all requested new
                        // ones. The edited parameter is excluded so it cannot refer to itself, and
                        // the rest are sorted with OrdinalStringComparer.
                        var fp = existFamilyParameters
                            .Select(p => new FormulaEditParameter(p))
                            .ToList();
                        fp.AddRange(newParameters.Select(p => new FormulaEditParameter(p)));

                        context = new EditFormulaContext(
                            newEditParameter.Value.Formula,
                            newEditParameter.Name,
                            title,
                            fp
                                .Where(p => p.Name != newEditParameter.Name)
                                .OrderBy(p => p.Name, new OrdinalStringComparer())
                                .ToList(),
                            isDark);
                    }

                    var view = new EditFormulaWindow() { Owner = win, DataContext = context };

                    if (view.ShowDialog().GetValueOrDefault())
                    {
                        // Returns the accepted formula text. The finally block still rolls back
                        // the temporary parameters after this return.
                        newFormula = context.Formula;
                        return true;
                    }
                }
                finally
                {
                    // Rollback runs on every path, including after a return or an exception, so no
                    // temporary parameter is ever committed.
                    t.RollBack();
                }
            }

            newFormula = string.Empty;
            return false;
        }

        /// <summary>Определение используется ли указанный параметр в формуле</summary>
        /// <param name="formula">Формула</param>
        /// <param name="parameterName">Имя параметра</param>
        public static bool IsParameterUsedInFormula(string formula, string parameterName)
        {
            // A null or empty formula uses no parameter.
            if (string.IsNullOrEmpty(formula))
                return false;

            // Регулярное выражения позволяет не перепутать параметры вроде "Ширина" и "Ширина ребра"
            string escapedParam = Regex.Escape(parameterName);
            // The name must be bounded by the start or end of the formula, whitespace or a
            // non-word character. With the name "Width", the formula "Width + 1" matches, while
            // "Widths + 1" and "MaxWidth" do not, because a letter sits next to the name.
            string pattern = @"(^|\s|\W)(" + escapedParam + @")(\s|\W|$)";
            return Regex.IsMatch(formula, pattern);
        }
        
        private FamilyParameter ReplaceParameterInternal(FamilyParameter parameter)
        {
            // A fresh GUID string is used as a temporary name, so the replacement cannot clash
            // with the original name or any other parameter.
            var replaceParameterGuid = Guid.NewGuid().ToString();
            var currentParameterName = parameter.Definition.Name;
            // This overload of ReplaceParameter takes a name and produces a non-shared family
            // parameter, placed in the same group and with the same instance/type setting.
            var newParameter = Document.FamilyManager.ReplaceParameter(
                parameter,
                replaceParameterGuid,
                parameter.Definition.GetGroupTypeId(),
                parameter.IsInstance);
            // Удаляем без проверок на связь, так как значение формы должен заново выставить пользователь
            if (newParameter != null)
            {
                // The original is removed and the replacement is given the original name. For
                // example, a shared "Width" ends up as a non-shared "Width".
                Document.FamilyManager.RemoveParameter(parameter);
                Document.FamilyManager.RenameParameter(newParameter, currentParameterName);
            }

            // Null when Revit did not produce a replacement. In that case nothing was removed or
            // renamed.
            return newParameter;
        }

        private FamilyParameter ReplaceParameterInternal(
            FamilyParameter parameter,
            ExternalDefinition externalDefinition,
            string spfFileName)
        {
            // The current shared parameter file is saved and restored in finally, whatever happens
            // during the replacement.
            var defaultSf = Document.Application.SharedParametersFilename;
            try
            {
                // The application's shared parameter file is pointed at the file that holds
                // externalDefinition for the duration of the replacement.
                Document.Application.SharedParametersFilename = spfFileName;

                if (!parameter.IsShared)
                {
                    // Из-за ошибки внутреннего ядра Revit, меняем имя для успешной замены параметра
                    Document.FamilyManager.RenameParameter(parameter, Guid.NewGuid().ToString());
                }

                var familyName = Document.Title;
                // The name check runs after the rename above. Replacing a non-shared "Width" with
                // a shared "Width" therefore passes, but an existing shared "Width" or any other
                // parameter already named "Width" stops the replacement with a localized error.
                if (Document.FamilyManager.Parameters.OfType<FamilyParameter>()
                    .Any(p => p.Definition.Name == externalDefinition.Name))
                {
                    throw new Exception(
                        string.Format(Language.GetItem("err39"), familyName, externalDefinition.Name));
                }

                // The result keeps the original parameter's group and instance/type setting but
                // takes the external definition's name and GUID.
                return Document.FamilyManager.ReplaceParameter(
                    parameter,
                    externalDefinition,
                    parameter.Definition.GetGroupTypeId(),
                    parameter.IsInstance);
            }
            finally
            {
                Document.Application.SharedParametersFilename = defaultSf;
            }
        }

        private FamilyParameter ChangeParameterGroupInternal(FamilyParameter parameter, ParameterGroupModel group)
        {
            // Both paths below build external definitions without the user's SPF file, inside the
            // temporary file that the service sets up.
            var createParameterService = new CreateParameterService();
            createParameterService.InvokeWithTemporarySpf(() =>
            {
                var isInstance = parameter.IsInstance;
                var name = parameter.Definition.Name;
                // The intermediate parameter is named after the original with "_TEMP" appended,
                // for example "Width" becomes "Width_TEMP".
                var tempName = name + "_TEMP";
                var spec = parameter.Definition.GetDataType();
                // The group is changed by two replacements that each take the new group: shared to
                // non-shared and back, or non-shared to shared and back.
                if (parameter.IsShared)
                {
                    // The GUID is saved before the first replacement. The second step rebuilds the
                    // shared definition with the same name, data type and GUID.
                    var guid = parameter.GUID;
                    // Сначала превращаем в темповый параметр
                    parameter = Document.FamilyManager.ReplaceParameter(parameter, tempName, group.ParameterGroup,
                        isInstance);
                    // Затем превращаем в целевой параметр
                    var externalDefinition = (ExternalDefinition)createParameterService.CreateExternalDefinitionWithoutSpf(
                        name, spec, guid);
                    parameter = Document.FamilyManager.ReplaceParameter(parameter, externalDefinition, group.ParameterGroup,
                        isInstance);
                }
                else
                {
                    // A non-shared parameter passes through a temporary shared definition with the
                    // "_TEMP" name and is then turned back into a non-shared parameter with its
                    // original name.
                    var externalDefinition =
                        (ExternalDefinition)createParameterService.CreateExternalDefinitionWithoutSpf(tempName, spec);
                    parameter = Document.FamilyManager.ReplaceParameter(parameter, externalDefinition,
                        group.ParameterGroup,
                        isInstance);
                    parameter = Document.FamilyManager.ReplaceParameter(parameter, name, group.ParameterGroup, isInstance);
                }
            });
            // The lambda assigns the captured parameter variable, so this returns the final
            // replacement object, not the one passed in.
            return parameter;
        }

        /// <summary>
        /// Fills the editable value model for the current type. Without a value, numeric fields are
        /// left untouched and only the display text is cleared. Yes/no shows "no". Storage types
        /// without a value kind (None) are marked unsupported. Doubles are converted from internal units to the
        /// parameter's display unit.
        /// </summary>
        private void ReadParameterValue(FamilyParameter familyParameter, FamilyParameterValue value,
            ParameterStorageType parameterStorageType)
        {
            // Read once from the current type. Integer, yes/no and double values are used only
            // when a value exists, while strings and element ids are read either way.
            var hasValue = Document.FamilyManager.CurrentType.HasValue(familyParameter);
            // The formula text is copied for every storage type, including unsupported ones.
            value.Formula = familyParameter.Formula;
            if (parameterStorageType == ParameterStorageType.String ||
                parameterStorageType == ParameterStorageType.ElementId)
            {
                // For strings and element ids the display text is the raw string itself.
                value.StringValue = Document.FamilyManager.CurrentType.AsString(familyParameter);
                value.DisplayValue = value.StringValue;
                // ValueChanged is cleared after each load, so the model starts as unedited.
                value.ValueChanged = false;
            }
            else if (parameterStorageType == ParameterStorageType.Integer)
            {
                var intValue = Document.FamilyManager.CurrentType.AsInteger(familyParameter);
                if (hasValue)
                {
                    // The typed value holds the raw integer. The display text is Revit's formatted
                    // string for it.
                    value.IntegerValue = intValue.Value;
                    value.DisplayValue = Document.FamilyManager.CurrentType.AsValueString(familyParameter);
                    value.ValueChanged = false;
                }
                else
                {
                    value.DisplayValue = string.Empty;
                    value.ValueChanged = false;
                }
            }
            else if (parameterStorageType == ParameterStorageType.Boolean)
            {
                var intValue = Document.FamilyManager.CurrentType.AsInteger(familyParameter);
                if (hasValue)
                {
                    // Only the value 1 counts as yes. 0 and any other integer show as "no".
                    value.BooleanValue = intValue.GetValueOrDefault() == 1;
                    value.DisplayValue = intValue.GetValueOrDefault() == 1
                        ? Language.GetCommonItem("yes")
                        : Language.GetCommonItem("no");
                    value.ValueChanged = false;
                }
                else value.DisplayValue = Language.GetCommonItem("no");
            }
            else if (parameterStorageType == ParameterStorageType.Double)
            {
                var doubleValue = Document.FamilyManager.CurrentType.AsDouble(familyParameter);
                if (hasValue)
                {
                    // Revit stores lengths internally in feet. For example, an internal 1.0
                    // becomes 304.8 when the parameter displays millimetres, while the display
                    // text is formatted by Revit.
                    value.DoubleValue = UnitUtils.ConvertFromInternalUnits(doubleValue.Value, familyParameter.GetUnitTypeId());
                    value.DisplayValue = Document.FamilyManager.CurrentType.AsValueString(familyParameter);
                    value.ValueChanged = false;
                }
                else
                {
                    value.DisplayValue = string.Empty;
                    value.ValueChanged = false;
                }
            }
            else if (parameterStorageType == ParameterStorageType.None)
            {
                // Unsupported values get no value fields at all. The editor can tell them apart by
                // Supported being false.
                value.Supported = false;
            }
        }

        /// <summary>
        /// Text-only counterpart of the overload above. Every branch writes one Value string
        /// instead of typed fields.
        /// </summary>
        private void ReadParameterValue(FamilyParameter familyParameter, IFamilyParameterValue value,
            ParameterStorageType parameterStorageType)
        {
            var hasValue = Document.FamilyManager.CurrentType.HasValue(familyParameter);
            value.Formula = familyParameter.Formula;
            if (parameterStorageType == ParameterStorageType.String ||
                parameterStorageType == ParameterStorageType.ElementId)
            {
                // Strings and element ids are read with AsString whether or not the current type
                // has a value.
                value.Value = Document.FamilyManager.CurrentType.AsString(familyParameter);
            }
            else if (parameterStorageType == ParameterStorageType.Integer)
            {
                if (hasValue)
                {
                    // Integers are shown as Revit's formatted string instead of the raw number.
                    value.Value = Document.FamilyManager.CurrentType.AsValueString(familyParameter);
                }
                else value.Value = string.Empty;
            }
            else if (parameterStorageType == ParameterStorageType.Boolean)
            {
                var intValue = Document.FamilyManager.CurrentType.AsInteger(familyParameter);
                if (hasValue)
                {
                    // Yes/no values become localized "yes" or "no". Only 1 counts as yes, and a
                    // missing value shows as "no".
                    value.Value = intValue.GetValueOrDefault() == 1
                        ? Language.GetCommonItem("yes")
                        : Language.GetCommonItem("no");
                }
                else value.Value = Language.GetCommonItem("no");
            }
            else if (parameterStorageType == ParameterStorageType.Double)
            {
                if (hasValue)
                {
                    // Doubles are shown as Revit's formatted string, with units.
                    value.Value = Document.FamilyManager.CurrentType.AsValueString(familyParameter);
                }
                else value.Value = string.Empty;
            }
            else if (parameterStorageType == ParameterStorageType.ElementId)
            {
                value.Value = Document.FamilyManager.CurrentType.AsValueString(familyParameter);
            }
        }
        
        private bool InvokeInTransaction(string trName, Action action)
        {
            try
            {
                // A single transaction wraps the action. If the action throws, the commit is
                // skipped and the using block disposes the transaction without committing it.
                using (Transaction t = new Transaction(Document, trName))
                {
                    t.Start();
                    action.Invoke();
                    t.Commit();
                    return true;
                }
            }
            catch (Exception exception)
            {
                // Any exception is shown in a message dialog on the current window. The call is
                // not awaited, so false is returned without waiting for the dialog to close.
                DialogManager.ShowMessageAsync(Interop.GetCurrentWindow(), Language.GetCommonItem("error"),
                    exception.Message);
                return false;
            }
        }

        private T GetInTransaction<T>(string trName, Func<T> action)
        {
            T result;
            // Same shape as InvokeInTransaction but returns the action's result and has no catch,
            // so failures reach the caller.
            using (Transaction t = new Transaction(Document, trName))
            {
                t.Start();
                result = action.Invoke();
                t.Commit();
            }

            return result;
        }

        private string GetTransactionName(string langKey)
        {
            // Produces "<plugin local name>: <localized item>", so transactions from this service
            // are grouped under the plugin's name in the undo list.
            return Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem(langKey);
        }

        private void SetFormulaWithDependants(FamilyParameter parameter, string formula)
        {
            // Sets the new formula first. The dependency search that follows must see the
            // parameter's new state.
            Document.FamilyManager.SetFormula(parameter, formula);
            // The parameter list is taken after the new formula is set. The search returns every
            // parameter whose formula refers to the changed one, directly or through other
            // parameters.
            foreach (FamilyParameter familyParameter in GetAllAffectedParameters(
                parameter, Document.FamilyManager.Parameters.OfType<FamilyParameter>().ToList()))
            {
                if (!string.IsNullOrEmpty(familyParameter.Formula))
                {
                    // Each dependent formula is set again to its own unchanged text, so the
                    // dependants are applied again after the change.
                    Document.FamilyManager.SetFormula(familyParameter, familyParameter.Formula);
                }
            }
        }

        /// <summary>
        /// Breadth-first search over formula references. If A changes, B has "A * 2", C has "B + 1"
        /// and D has "5", the result is B and C.
        /// </summary>
        private IEnumerable<FamilyParameter> GetAllAffectedParameters(FamilyParameter changedParameter, List<FamilyParameter> parameters)
        {
            // The changed parameter is added first so it cannot be queued again through a cycle.
            // The set also stops other cycles such as B referring to C and C referring to B.
            var affectedSet = new HashSet<FamilyParameter>() { changedParameter };
            var queue = new Queue<FamilyParameter>();
            queue.Enqueue(changedParameter);

            while (queue.Count > 0)
            {
                var currentParam = queue.Dequeue();

                // Each dequeued parameter is tested against every parameter in the list, so the
                // number of regex checks grows with the square of the parameter count in the worst
                // case.
                foreach (var param in parameters)
                {
                    // Parameters that cannot take a formula are never treated as dependants.
                    if(!param.CanAssignFormula)
                        continue;

                    if (!affectedSet.Contains(param) &&
                        IsParameterUsedInFormula(param.Formula, currentParam.Definition.Name))
                    {
                        affectedSet.Add(param);
                        queue.Enqueue(param);
                    }
                }
            }

            // The changed parameter was only a starting point. Removing it leaves just the
            // parameters that depend on it.
            affectedSet.Remove(changedParameter);
            return affectedSet;
        }

        private string ValidateFormula(FamilyParameter parameter, string formula)
        {
            try
            {
                // When a transaction is already open, the document is modifiable and a
                // subtransaction is used. Otherwise a short-lived transaction is opened. Both are
                // always rolled back.
                if (Document.IsModifiable)
                {
                    using (SubTransaction st = new SubTransaction(Document))
                    {
                        st.Start();
                        try
                        {
                            // The formula is checked by actually setting it. Revit's exception
                            // message becomes the validation error.
                            Document.FamilyManager.SetFormula(parameter, formula);
                        }
                        catch (Exception exception)
                        {
                            st.RollBack();
                            return exception.Message;
                        }

                        // Rolled back even on success, so validation never changes the document.
                        st.RollBack();
                    }
                }
                else
                {
                    using (var t = new Transaction(Document, "Validate formula"))
                    {
                        t.Start();
                        try
                        {
                            Document.FamilyManager.SetFormula(parameter, formula);
                        }
                        catch (Exception exception)
                        {
                            t.RollBack();
                            return exception.Message;
                        }

                        t.RollBack();
                    }
                }

                // An empty string means the formula was accepted.
                return string.Empty;
            }
            catch (Exception exception)
            {
                // Failures in starting or rolling back the transaction are reported as validation
                // errors too.
                return exception.Message;
            }
        }

        /// <summary>
        /// Same rolled-back pattern as ValidateFormula, but the resulting value is read after the
        /// formula is set and before the rollback.
        /// </summary>
        private string EvaluateFormula(FamilyParameter parameter, string formula)
        {
            try
            {
                string result;
                if (Document.IsModifiable)
                {
                    using (SubTransaction st = new SubTransaction(Document))
                    {
                        st.Start();
                        try
                        {
                            Document.FamilyManager.SetFormula(parameter, formula);
                            // String parameters return their raw text. All other types return
                            // Revit's formatted value for the current type, with units.
                            result = parameter.StorageType == StorageType.String
                                ? Document.FamilyManager.CurrentType.AsString(parameter)
                                : Document.FamilyManager.CurrentType.AsValueString(parameter);
                        }
                        catch (Exception exception)
                        {
                            st.RollBack();
                            // An error message comes back as the result text itself. The public
                            // overload validates first so that callers can tell errors apart from
                            // values.
                            return exception.Message;
                        }

                        st.RollBack();
                    }
                }
                else
                {
                    using (var t = new Transaction(Document, "Evaluate formula"))
                    {
                        t.Start();
                        try
                        {
                            Document.FamilyManager.SetFormula(parameter, formula);
                            result = parameter.StorageType == StorageType.String
                                ? Document.FamilyManager.CurrentType.AsString(parameter)
                                : Document.FamilyManager.CurrentType.AsValueString(parameter);
                        }
                        catch (Exception exception)
                        {
                            t.RollBack();
                            return exception.Message;
                        }

                        t.RollBack();
                    }
                }

                // The value was captured before the rollback, so it outlives the temporary
                // formula.
                return result;
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        private FamilySizeTableManager GetFamilySizeTableManager(bool createIfNotExists)
        {
            // Once found or created, the manager is kept in the field and returned on every later
            // call.
            if (_familySizeTableManager != null) 
                return _familySizeTableManager;
            
            // Looks up the manager for the document itself by passing InvalidElementId as the
            // family id.
            _familySizeTableManager = FamilySizeTableManager.GetFamilySizeTableManager(Document, ElementId.InvalidElementId);
                
            // When createIfNotExists is false, a null result is returned but not cached, so the
            // next call looks again.
            if (_familySizeTableManager == null & createIfNotExists)
            {
                // Creation failure raises a localized InvalidOperationException, which
                // ImportSizeTable catches and returns as its error text.
                if (!FamilySizeTableManager.CreateFamilySizeTableManager(Document, ElementId.InvalidElementId))
                    throw new InvalidOperationException(Language.GetItem("err48"));

                // After creation the manager is fetched again. The create call returns only a
                // success flag, not the manager.
                _familySizeTableManager = FamilySizeTableManager.GetFamilySizeTableManager(Document, ElementId.InvalidElementId);
            }

            return _familySizeTableManager;
        }

        #endregion
    }
}
