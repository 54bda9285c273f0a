/*
 * Assigns Revit rebar cover types to the clear-cover parameters of floors, walls and family
 * instances. Each public method turns a millimetre thickness into a RebarCoverType through
 * GetOrCreateCoverType, which reuses a matching type in the active document or creates one. It
 * then writes that type's id to each requested parameter that exists and is writable.
 * SetZeroRebarCover and the three-thickness floor overload open their own transaction. The other
 * overloads do not, so the caller must already hold an open transaction, because creating a type
 * or setting a parameter changes the document.
 */
namespace Reinforcement.Common.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using RenbeRia.Utils;

    /// <summary>
    /// Утилиты для нанесения защитного слоя
    /// </summary>
    public static class RebarCoverUtils
    {
        /// <summary>
        /// Compared against CoverDistance, which is in Revit's internal feet, so it allows about
        /// 0.03 mm of difference.
        /// </summary>
        private const double Tolerance = 0.0001;

        /// <summary>
        /// Set 0 rebar cover
        /// </summary>
        /// <param name="floor">Перекрытие</param>
        public static void SetZeroRebarCover(this Floor floor)
        {
            // The bool-flag overload called below opens no transaction of its own, so this wrapper
            // supplies one.
            using (var t = new Transaction(floor.Document, "Set cover to 0"))
            {
                t.Start();
                // Resolves to the Floor overload with coverInMm; the int 0 widens to double and
                // all three faces get a zero-thickness type.
                floor.SetRebarCover(0, true, true, true);
                t.Commit();
            }
        }

        /// <summary>
        /// Обложить выбранное арматурой
        /// </summary>
        /// <param name="familyInstance">Семейство</param>
        /// <param name="coverInMm">Значение толщины защитного слоя в мм</param>
        /// <param name="coverTop">Учитывать верхний</param>
        /// <param name="coverBottom">Учитывать нижний</param>
        /// <param name="coverOther">Учитывать боковые/торцевые</param>
        public static void SetRebarCover(
            this FamilyInstance familyInstance,
            double coverInMm,
            bool coverTop = true,
            bool coverBottom = true,
            bool coverOther = true)
        {
            // The type is resolved before any flag is checked, so a type may be created even when
            // every flag is false or no parameter is writable.
            var coverType = GetOrCreateCoverType(coverInMm);

            var parameters = new List<BuiltInParameter>();
            if (coverTop)
                parameters.Add(BuiltInParameter.CLEAR_COVER_TOP);

            if (coverBottom)
                parameters.Add(BuiltInParameter.CLEAR_COVER_BOTTOM);

            if (coverOther)
                parameters.Add(BuiltInParameter.CLEAR_COVER_OTHER);

            parameters.ForEach(
                bip =>
            {
                var p = familyInstance.get_Parameter(bip);
                // Missing or read-only parameters are skipped without any error, so some faces can
                // keep their old cover.
                if (p != null && !p.IsReadOnly)
                    p.Set(coverType.Id);
            });
        }

        /// <summary>
        /// Обложить перекрытие арматурой
        /// </summary>
        /// <param name="floor">Перекрытие</param>
        /// <param name="coverInMm">Значение толщины защитного слоя в мм</param>
        /// <param name="coverTop">Учитывать верхний</param>
        /// <param name="coverBottom">Учитывать нижний</param>
        /// <param name="coverOther">Учитывать боковые/торцевые</param>
        public static void SetRebarCover(
            this Floor floor,
            double coverInMm,
            bool coverTop = true,
            bool coverBottom = true,
            bool coverOther = true)
        {
            var coverType = GetOrCreateCoverType(coverInMm);

            var parameters = new List<BuiltInParameter>();
            if (coverTop)
                parameters.Add(BuiltInParameter.CLEAR_COVER_TOP);

            if (coverBottom)
                parameters.Add(BuiltInParameter.CLEAR_COVER_BOTTOM);

            if (coverOther)
                parameters.Add(BuiltInParameter.CLEAR_COVER_OTHER);

            parameters.ForEach(
                bip =>
                {
                    var p = floor.get_Parameter(bip);
                    if (p != null && !p.IsReadOnly)
                        p.Set(coverType.Id);
                });
        }

        /// <summary>
        /// Обложить перекрытие арматурой
        /// </summary>
        /// <param name="floor">Перекрытие</param>
        /// <param name="topCoverInMm">Толщина защитного слоя в мм в верхней части</param>
        /// <param name="bottomCoverInMm">Толщина защитного слоя в мм в нижней части</param>
        /// <param name="otherCoverInMm">Толщина защитного слоя в мм по боковым поверхностям</param>
        public static void SetRebarCover(this Floor floor, double topCoverInMm, double bottomCoverInMm, double otherCoverInMm)
        {
            // Each face resolves its own type, so the three thicknesses may map to up to three
            // different cover types.
            using (var t = new Transaction(floor.Document, "Change covers"))
            {
                t.Start();

                // GetOrCreateCoverType runs only after the parameter passes the check, so no type
                // is created for a face that cannot be set.
                Parameter p = floor.get_Parameter(BuiltInParameter.CLEAR_COVER_TOP);
                if (p != null && !p.IsReadOnly)
                    p.Set(GetOrCreateCoverType(topCoverInMm).Id);

                p = floor.get_Parameter(BuiltInParameter.CLEAR_COVER_BOTTOM);
                if (p != null && !p.IsReadOnly)
                    p.Set(GetOrCreateCoverType(bottomCoverInMm).Id);

                p = floor.get_Parameter(BuiltInParameter.CLEAR_COVER_OTHER);
                if (p != null && !p.IsReadOnly)
                    p.Set(GetOrCreateCoverType(otherCoverInMm).Id);

                t.Commit();
            }
        }

        /// <summary>
        /// Обложить стену арматурой
        /// </summary>
        /// <param name="wall">Стена</param>
        /// <param name="coverInMm">Значение толщины защитного слоя в мм</param>
        /// <param name="coverExterior">Учитывать внешний</param>
        /// <param name="coverInterior">Учитывать внутренний</param>
        /// <param name="coverOther">Учитывать боковые/торцевые</param>
        public static void SetRebarCover(
            this Wall wall,
            double coverInMm,
            bool coverExterior = true,
            bool coverInterior = true,
            bool coverOther = true)
        {
            // Walls use exterior and interior parameters in place of the top and bottom ones used
            // for floors.
            var coverType = GetOrCreateCoverType(coverInMm);

            var parameters = new List<BuiltInParameter>();
            if (coverExterior)
                parameters.Add(BuiltInParameter.CLEAR_COVER_EXTERIOR);

            if (coverInterior)
                parameters.Add(BuiltInParameter.CLEAR_COVER_INTERIOR);

            if (coverOther)
                parameters.Add(BuiltInParameter.CLEAR_COVER_OTHER);

            parameters.ForEach(
                bip =>
                {
                    var p = wall.get_Parameter(bip);
                    if (p != null && !p.IsReadOnly)
                        p.Set(coverType.Id);
                });
        }

        /// <summary>
        /// Searches the document linearly, and the first type within Tolerance wins; a new type is
        /// named from a localized prefix, the millimetre value as given, and a localized unit word.
        /// </summary>
        private static RebarCoverType GetOrCreateCoverType(double coverInMm)
        {
            // The lookup always uses the active UI document, not the document of the element being
            // changed.
            var coverTypes = new FilteredElementCollector(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document)
                .OfClass(typeof(RebarCoverType))
                .Cast<RebarCoverType>()
                .ToList();

            RebarCoverType coverType = null;
            foreach (var ct in coverTypes)
            {
                // For example, 25 mm converts to about 0.082 ft, and any existing type whose
                // distance differs from that by less than 0.0001 is reused.
                if (Math.Abs(ct.CoverDistance - coverInMm.MmToFt()) < Tolerance)
                {
                    coverType = ct;
                    break;
                }
            }

            // A new type is created only when nothing matched, and its distance is the same
            // converted value used in the comparison.
            return
                coverType ??
                RebarCoverType.Create(
                    RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document,
                    $"{ModPlusAPI.Language.GetItem("RevitDlls", "r1")} {coverInMm} {ModPlusAPI.Language.GetCommonItem("mm")}",
                    coverInMm.MmToFt());
        }
    }
}
