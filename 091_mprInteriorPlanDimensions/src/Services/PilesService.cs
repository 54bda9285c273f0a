namespace mprInteriorPlanDimensions.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Configurations;
    using Enums;
    using Models;
    using Models.Wrappers;
    using ModPlusAPI;
    using RenbeRia.Utils;
    using Utils;

    /// <summary>
    /// Размеры свай: сваи собираются в группы по расстоянию между ними, каждая группа получает размер по центрам
    /// свай по горизонтали и по вертикали с привязкой к ближайшим осям
    /// </summary>
    public class PilesService : BaseService
    {
        private readonly PilesConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="PilesService"/> class.
        /// </summary>
        /// <param name="configuration">Конфигурация</param>
        /// <param name="uiApplication"><see cref="UIApplication"/></param>
        public PilesService(PilesConfiguration configuration, UIApplication uiApplication)
            : base(uiApplication, configuration)
        {
            _configuration = configuration;
        }

        /// <inheritdoc />
        public override void Process()
        {
            SafeExecute.Execute(() => RenbeRia.RenbeRiaEvent.Run(ProcessPiles));
        }

        /// <summary>
        /// Группы свай: свая входит в первую группу, условию которой она отвечает, иначе начинает новую
        /// </summary>
        /// <param name="piles">Сваи</param>
        /// <param name="view">Вид</param>
        internal List<PilesGroup> GetGroups(IEnumerable<PileWrappers> piles, Autodesk.Revit.DB.View view)
        {
            var groups = new List<PilesGroup>();
            foreach (var pile in piles)
            {
                if (!groups.Any(g => g.TryAdd(pile, _configuration)))
                    groups.Add(PilesGroup.Create(pile, view));
            }

            return groups;
        }

        private void ProcessPiles()
        {
            var piles = _configuration.PilesSelectorContext.Elements
                .Where(e => e.Element is FamilyInstance)
                .Select(e => new PileWrappers(e))
                .Where(p => p.IsDefined)
                .ToList();
            if (!piles.Any())
                return;

            var grids = GetGrids(_configuration.GridSelectorContext.Elements);
            var doc = UiApplication.ActiveUIDocument.Document;
            var view = UiApplication.ActiveUIDocument.ActiveGraphicalView;
            var offset = _configuration.PilesFirstOffset.MmToFt() * view.Scale;
            var elevation = ((ViewPlan)view).GetViewPlanCutPlaneElevation();
            using (var transaction = new Transaction(doc, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h18")}"))
            {
                transaction.Start();
                foreach (var group in GetGroups(piles, view))
                {
                    foreach (var dimension in group.GetDimensions(
                                 grids,
                                 offset,
                                 elevation,
                                 _configuration.PilesHorizontalDimensionsPosition == HorizontalDimensionsPosition.Top,
                                 _configuration.PilesVerticalDimensionsPosition == VerticalDimensionsPosition.Right))
                    {
                        CreateDimension(dimension.Item1, dimension.Item2);
                    }
                }

                transaction.Commit();
            }
        }
    }
}
