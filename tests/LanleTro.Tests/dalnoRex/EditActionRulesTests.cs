namespace LanleTro.Tests.dalnoRex
{
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.DB;
    using global::dalnoRex.Enums;
    using global::dalnoRex.Models;
    using global::dalnoRex.Models.EditActions;
    using global::dalnoRex.Models.ParameterModels.Edit;
    using global::dalnoRex.PartContexts;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class EditActionRulesTests
    {
        /// <summary>
        /// The actions of a row are exported to Excel as their titles, one a line, and the import reads each line back
        /// into the action it names (the edit sections' import goes through the same parsing).
        /// </summary>
        [Fact]
        public void ExportedActionTitlesAreReadBackIntoTheSameActions()
        {
            WithLanguage(() =>
            {
                var text = new ParameterGroupModel(GroupTypeId.Text);
                var exported = new BaseEditAction[]
                {
                    new RenameAction("Depth 2"), new ChangeGroupAction(text), new MakeTypeAction(),
                };
                var row = new Row();
                var context = new EditActionsContext(true, null);

                var results = exported.Select(a => context.TryAddAction(row, a.FullTitle, new[] { text }.ToList())).ToList();

                Assert.All(results, r => Assert.Equal(TryAddActionResult.Added, r));
                Assert.Equal(exported.Select(a => a.FullTitle), row.Actions.Select(a => a.FullTitle));
                Assert.Equal(
                    TryAddActionResult.GroupNotRecognized,
                    context.TryAddAction(row, "Group: \"Unknown\"", new[] { text }.ToList()));
                Assert.Equal(TryAddActionResult.NotRecognized, context.TryAddAction(row, "Paint it", new[] { text }.ToList()));
            });
        }

        /// <summary>
        /// A remove-categories action read back from its title removes the categories; it is not taken for an add.
        /// </summary>
        [Fact]
        public void RemoveCategoriesTitleIsReadBackAsARemoval()
        {
            WithLanguage(() =>
            {
                var row = new Row();
                var walls = new RenbeRia.Models.RevitBuiltInCategory(BuiltInCategory.OST_Walls);
                var title = new RemoveCategoriesAction(new[] { walls }.ToList()).FullTitle;

                Assert.Equal(TryAddActionResult.Added, new EditActionsContext(false, null).TryAddAction(row, title, []));
                Assert.Equal(new[] { BuiltInCategory.OST_Walls }, Assert.IsType<RemoveCategoriesAction>(Assert.Single(row.Actions)).Categories);
            });
        }

        /// <summary>
        /// The queue of a row keeps one action of a kind (the latest), instance and type exclude each other, and a
        /// removed parameter takes no other change.
        /// </summary>
        [Fact]
        public void QueueKeepsTheLatestOfAKindAndARemovedParameterTakesNoOtherChange()
        {
            WithLanguage(() =>
            {
                var row = new Row();

                Assert.True(new RenameAction("A").TryAddToParameter(row));
                Assert.True(new RenameAction("B").TryAddToParameter(row));
                Assert.True(new MakeTypeAction().TryAddToParameter(row));
                Assert.False(new MakeInstanceAction().TryAddToParameter(row)); // it is an instance parameter already
                Assert.Equal(new[] { "Rename: B", "Type" }, row.Actions.Select(a => a.Title));

                Assert.True(new RemoveAction().TryAddToParameter(row));
                Assert.False(new RenameAction("C").TryAddToParameter(row));
                Assert.Equal(new[] { "Remove" }, row.Actions.Select(a => a.Title));
            });
        }

        private static void WithLanguage(System.Action test)
        {
            File.WriteAllText(
                Path.Combine(Constants.LanguagesDirectory, "dr-DR.xml"),
                "<ModPlus><Common><remove>Remove</remove></Common><dalnoRex><t9>Formula</t9><t10>Group</t10><t11>Vary</t11>" +
                "<t12>yes</t12><t13>no</t13><t16>Rename</t16><t109>To family</t109><t112>Instance</t112><t113>Type</t113>" +
                "<t154>Add categories</t154><t155>Remove categories</t155><t192>Lock</t192><t193>Unlock</t193>" +
                "<t195>To shared</t195><t203>Clear formula</t203></dalnoRex></ModPlus>");
            Language.SetCurrentLanguage("dr-DR");
            try
            {
                test();
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        /// <summary>
        /// A family parameter row of the edit sections: a renamable instance parameter in the "Data" group.
        /// </summary>
        private class Row : EditBaseParameter
        {
            public Row()
            {
                Name = "Depth";
                Group = "Data";
                InstanceOrType = InstanceOrType.Instance;
                CanRename = true;
                CanRemove = true;
                CanChangeGroup = true;
                CanChangeInstanceOrType = true;
            }
        }
    }
}
