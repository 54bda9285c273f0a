/*
 * Copies assembly instances by copying each member element separately and then rebuilding the
 * assembly in the target with AssemblyInstance.Create. CopyBatch clears the shared
 * _createdAssemblies list and runs the base Copy, one transaction each, for every assembly. It
 * then uses one more transaction to give every new assembly the source's type name. An existing
 * target assembly with the same type name is handled through TypesDuplicateAction; on replace,
 * that assembly and its members are deleted before copying. The naming category falls back from
 * the source's own category to a member category that is valid in the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;
using ModPlusAPI;
using RenbeRia.Utils;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    /// <summary>
    /// Стратегия копирования ассамблей. Сначала копируются все члены ассамблеи,
    /// затем создаются ассамблеи из скопированных членов.
    /// </summary>
    public class AssemblyCopyStrategy : CopyStrategyBase<AssemblyInstance>
    {
        /// <summary>
        /// Pairs each newly created assembly's id with the source type name it must receive. It is
        /// filled by CopyInner during the copy loop and read afterwards by CopyBatch.
        /// </summary>
        private readonly List<(ElementId AssemblyId, string TypeName)> _createdAssemblies =
            new List<(ElementId, string)>();

        /// <inheritdoc />
        public override void CopyBatch(RevitDocument originalDocument, RevitDocument targetDocument,
            IEnumerable<(BrowserItem BrowserItem, Element Element)> elements, CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            // Clearing here keeps entries from an earlier batch from being renamed again.
            _createdAssemblies.Clear();

            foreach (var element in elements)
            {
                Copy(originalDocument, targetDocument, element, copyPasteOptions, settings);
            }

            // When no assembly was created, for example because all were skipped or failed, no
            // rename transaction is opened.
            if (_createdAssemblies.Count == 0)
                return;

            // Type names are assigned only after every assembly has been copied, in one separate
            // transaction.
            using (var t = new Transaction(targetDocument.Document, Language.GetItem("assemblyRenameTransaction")))
            {
                t.Start();
                if (settings.SuppressWarnings)
                    WarningSwallower.Set(t);

                try
                {
                    foreach (var (assemblyId, typeName) in _createdAssemblies)
                    {
                        // Entries with an empty name, or whose id no longer resolves to an
                        // AssemblyInstance, are skipped.
                        if (string.IsNullOrEmpty(typeName) ||
                            targetDocument.Document.GetElement(assemblyId) is not AssemblyInstance assembly)
                            continue;

                        // A failed rename only logs a warning. The loop goes on and the
                        // transaction still commits the other renames.
                        try
                        {
                            assembly.AssemblyTypeName = typeName;
                        }
                        catch (Exception exception)
                        {
                            Logger.Instance.AddWarning(string.Format(
                                Language.GetItem("assemblyTypeNameSetError"),
                                typeName,
                                exception.Message));
                        }
                    }

                    t.Commit();
                }
                catch
                {
                    // Any other failure rolls back all the renames without logging.
                    if (t.HasStarted())
                        t.RollBack();
                }
            }
        }

        /// <inheritdoc />
        protected override void CopyInner(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            AssemblyInstance assembly,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            // The source type name serves both as the duplicate key in the target and as the name
            // assigned later in CopyBatch.
            var typeName = assembly.AssemblyTypeName;
            var existingAssembly = FindAssemblyByTypeName(targetDocument.Document, typeName);

            var needReplace = CheckNeedReplace(
                () => existingAssembly != null,
                settings.TypesDuplicateAction,
                string.Format(Language.GetItem("assemblyExists"), typeName, Environment.NewLine));

            // CheckNeedReplace either throws or returns true for Abort, Ask and Replace. So an
            // existing assembly with needReplace false only arises for other action values, and
            // that case is skipped too.
            if (existingAssembly != null && !needReplace)
            {
                throw new SkippedException();
            }

            if (existingAssembly != null)
            {
                // The member ids are read before the assembly is deleted, so the members can be
                // deleted next.
                var existingMemberIds = existingAssembly.GetMemberIds();
                Delete(targetDocument, existingAssembly.Id);
                Delete(targetDocument, existingMemberIds);
            }

            var memberIds = CopyMembers(originalDocument, targetDocument, assembly, copyPasteOptions);
            // If no member could be copied, no assembly is created and the element is reported as
            // skipped.
            if (memberIds.Count == 0)
            {
                throw new SkippedException();
            }

            var namingCategoryId = ResolveNamingCategory(assembly, memberIds, targetDocument.Document);
            // The new assembly is built from the copied member ids. Its type name is set later by
            // CopyBatch, not here.
            var newAssembly = AssemblyInstance.Create(targetDocument.Document, memberIds, namingCategoryId);
            _createdAssemblies.Add((newAssembly.Id, typeName));
        }

        /// <summary>
        /// Copies members one by one, applying the source document's LinkTransform. Members missing
        /// in the source are skipped. A member that fails to copy logs a warning and the loop
        /// continues, so the result can hold fewer ids than the assembly has members.
        /// </summary>
        private List<ElementId> CopyMembers(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            AssemblyInstance assembly,
            CopyPasteOptions copyPasteOptions)
        {
            var copiedIds = new List<ElementId>();

            foreach (var memberId in assembly.GetMemberIds())
            {
                var sourceMember = originalDocument.Document.GetElement(memberId);
                if (sourceMember == null)
                    continue;

                try
                {
                    // Each call copies a single member, so its result relates to that member
                    // alone.
                    var copyResult = ElementTransformUtils.CopyElements(
                        originalDocument.Document,
                        new List<ElementId> { memberId },
                        targetDocument.Document,
                        originalDocument.LinkTransform,
                        copyPasteOptions);

                    // The copy result can contain several ids, and FindCopiedElement picks the one
                    // that stands for the member.
                    var copiedId = FindCopiedElement(targetDocument.Document, copyResult, sourceMember);
                    if (copiedId != null)
                    {
                        copiedIds.Add(copiedId);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Instance.AddWarning(string.Format(
                        Language.GetItem("assemblyMemberCopyError"),
                        sourceMember.Name,
                        memberId,
                        assembly.AssemblyTypeName,
                        exception.Message));
                }
            }

            return copiedIds;
        }

        /// <summary>
        /// Resolves the copied ids, dropping ids with no element and any ElementType. It prefers
        /// the element whose category matches the source member and otherwise takes the first
        /// remaining one. For example, if the result holds a type, a wall and a tag for a source
        /// wall, the type is dropped and the wall is returned. If nothing remains, it returns null.
        /// </summary>
        private static ElementId FindCopiedElement(
            Document targetDocument,
            ICollection<ElementId> copiedIds,
            Element sourceMember)
        {
            var elements = copiedIds
                .Select(targetDocument.GetElement)
                .OfType<Element>()
                .Where(e => e is not ElementType)
                .ToList();

            if (elements.Count == 0)
                return null;

            var match = elements.FirstOrDefault(e =>
                e.Category != null && sourceMember.Category != null && e.Category.Id == sourceMember.Category.Id);

            return (match ?? elements[0]).Id;
        }

        /// <summary>
        /// A null or empty type name returns null, so such an assembly is never treated as a
        /// duplicate. Matching is ordinal, which makes it case-sensitive.
        /// </summary>
        private static AssemblyInstance FindAssemblyByTypeName(Document document, string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;

            return new FilteredElementCollector(document)
                .OfClass(typeof(AssemblyInstance))
                .OfType<AssemblyInstance>()
                .FirstOrDefault(a => string.Equals(a.AssemblyTypeName, typeName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Uses the source assembly's naming category if the target accepts it for these members.
        /// Otherwise it uses the first member category the target accepts. If none is accepted, it
        /// still returns the source category.
        /// </summary>
        private static ElementId ResolveNamingCategory(
            AssemblyInstance sourceAssembly,
            ICollection<ElementId> memberIds,
            Document targetDocument)
        {
            var sourceNamingCategory = sourceAssembly.NamingCategoryId;
            if (IsValidTargetNamingCategory(targetDocument, sourceNamingCategory, memberIds))
                return sourceNamingCategory;

            foreach (var memberId in memberIds)
            {
                var category = targetDocument.GetElement(memberId)?.Category;
                if (category != null && IsValidTargetNamingCategory(targetDocument, category.Id, memberIds))
                    return category.Id;
            }

            return sourceNamingCategory;
        }

        private static bool IsValidTargetNamingCategory(
            Document targetDocument,
            ElementId categoryId,
            ICollection<ElementId> memberIds)
        {
            // Null and invalid ids are rejected before AssemblyInstance.IsValidNamingCategory is
            // asked.
            return categoryId != null
                   && categoryId != ElementId.InvalidElementId
                   && AssemblyInstance.IsValidNamingCategory(targetDocument, categoryId, memberIds);
        }
    }
}
