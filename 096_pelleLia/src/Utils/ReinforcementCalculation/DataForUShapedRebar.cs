using Autodesk.Revit.DB.Structure;
using pelleLia.Enums;
using pelleLia.Models;
using RenbeRia;
using RenbeRia.Utils;

namespace pelleLia.Utils.ReinforcementCalculation
{
    /// <summary>
    /// Класс, включающий данные для размещения U-образных стержней
    /// </summary>
    public class DataForUShapedRebar
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataForUShapedRebar"/> class.
        /// </summary>
        /// <param name="topLongCenterOffset">Смещение к верхнему слою U-образного стержня в горизонтальном направлении</param>
        /// <param name="topTransCenterOffset">Смещение к верхнему слою U-образного стержня в вертикальном направлении</param>
        /// <param name="botLongCenterOffset">Смещение к нижнему слою U-образного стержня в горизонтальном направлении</param>
        /// <param name="botTransCenterOffset">Смещение к нижнему слою U-образного стержня в вертикальном направлении</param>
        /// <param name="longWidth">Размещаемая ширина стержней в направлении горизонтального фона армирования</param>
        /// <param name="transWidth">Размещаемая ширина стержней в направлении вертикального фона армирования</param>
        protected DataForUShapedRebar(
            double topLongCenterOffset, 
            double topTransCenterOffset,
            double botLongCenterOffset, 
            double botTransCenterOffset,
            double longWidth,
            double transWidth)
        {
            TopLongCenterOffset = topLongCenterOffset;
            TopTransCenterOffset = topTransCenterOffset;

            BotLongCenterOffset = botLongCenterOffset;
            BotTransCenterOffset = botTransCenterOffset;

            LongWidth = longWidth;
            TransWidth = transWidth;
        }

        /// <summary>
        /// Выполняет вычисление смещений для U-образных стержней
        /// </summary>
        /// <param name="advancedFloor">Перекрытие с данными армирования</param>
        /// <param name="uShapedDiameter">Диаметр стержня формы, для которого выполняется расчет</param>
        /// <returns>Данные для размещения U-образных стержней</returns>
        public static DataForUShapedRebar Calculate(AdvancedFloor advancedFloor, double uShapedDiameter)
        {
            var reinforcementData = advancedFloor.ReinforcementData;
            double topCover = reinforcementData.GetTopCoverForBackgroundReinforcementFt();
            double botCover = reinforcementData.GetBottomCoverForBackgroundReinforcementFt();
            double thickness = advancedFloor.Thickness.MmToFt();

            double topLongitudinalDiameter = reinforcementData.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt;
            double botLongitudinalDiameter = reinforcementData.BackgroundBottomMeshLongitudinalWorkingRebarBarType.ModelDiameterFt;
            double botTransverseDiameter = reinforcementData.BackgroundBottomMeshTransverseWorkingRebarBarType.ModelDiameterFt;

            // The top leg of the U runs along the top longitudinal bars: along the longitudinal
            // direction its centre sits half a diameter inside the top of the longitudinal bar,
            // and across it half a diameter below it.
            double topLongitudinalCenterOffset = topCover + topLongitudinalDiameter - uShapedDiameter / 2;
            double topTransverseCenterOffset = topCover + topLongitudinalDiameter + uShapedDiameter / 2;

            double botLongitudinalCenterOffset;
            double botTransverseCenterOffset;
            // With a mirrored bottom mesh the longitudinal bars are outermost at the bottom, so
            // the bottom leg uses the longitudinal diameter; otherwise the transverse bars are
            // outermost.
            if (reinforcementData.BottomMeshOrientation == BottomMeshOrientation.Mirrored)
            {
                botLongitudinalCenterOffset = botCover + botLongitudinalDiameter - uShapedDiameter / 2;
                botTransverseCenterOffset = botCover + botLongitudinalDiameter + uShapedDiameter / 2;
            }
            else
            {
                botLongitudinalCenterOffset = botCover + botTransverseDiameter + uShapedDiameter / 2;
                botTransverseCenterOffset = botCover + botTransverseDiameter - uShapedDiameter / 2;
            }

            // The widths are centre-to-centre leg distances; e.g. thickness 0.66 ft with offsets
            // 0.10 and 0.12 gives 0.44 ft. A thin slab can make the width zero or negative, and
            // this is not checked.
            var longitudinalWidth = thickness - topLongitudinalCenterOffset - botLongitudinalCenterOffset;
            var transverseWidth = thickness - topTransverseCenterOffset - botTransverseCenterOffset;

            return new DataForUShapedRebar(
                topLongitudinalCenterOffset,
                topTransverseCenterOffset,
                botLongitudinalCenterOffset,
                botTransverseCenterOffset,
                longitudinalWidth,
                transverseWidth);
        }

        /// <summary>
        /// Свойство получения значения смещения к верхнему слою U-образного стрежня в горизонтальном направлении
        /// В метрических единицах системы Revit
        /// </summary>
        public double TopLongCenterOffset { get; }

        /// <summary>
        /// Свойство получения значения смещения к верхнему слою U-образного стрежня в вертикальном направлении
        /// В метрических единицах системы Revit
        /// </summary>
        public double TopTransCenterOffset { get; }

        /// <summary>
        /// Свойство получения значения смещения к нижнему слою U-образного стрежня в горизонтальном направлении
        /// В метрических единицах системы Revit
        /// </summary>
        public double BotLongCenterOffset { get; }

        /// <summary>
        /// Свойство получения значения смещения к нижнему слою U-образного стрежня в вертикальном направлении
        /// В метрических единицах системы Revit
        /// </summary>
        public double BotTransCenterOffset { get; }

        /// <summary>
        /// Свойство получения значения размера второго размера фигуры фона в направлении горизонтального армирования
        /// </summary>
        public double LongWidth { get; }

        /// <summary>
        /// Свойство получения значения размера второго размера фигуры фона в направлении вертикального армирования
        /// </summary>
        public double TransWidth { get; }
    }
}
