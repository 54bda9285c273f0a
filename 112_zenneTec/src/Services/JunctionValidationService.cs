/*
 * Checks a tee or tap context before conversion and returns a localized ValidationResult for the
 * first rule that fails. Both public checks begin with ValidateCommon, which requires a straight
 * branch and a main curve type that exists and is editable, then apply their own geometric rules,
 * and finish by requiring that the type's routing preferences contain the fitting kind to be
 * created. Each step returns at once, so only the earliest failing reason is reported.
 */
using Autodesk.Revit.DB;
using zenneTec.Models;
using zenneTec.Utils;
using ModPlusAPI;
using System.Linq;

namespace zenneTec.Services
{
    /// <summary>
    /// Общая валидация и проверка возможности разбора MEP-линии
    /// </summary>
    public class JunctionValidationService : BaseService
    {
        private readonly JunctionSymbolService junctionSymbolService = new JunctionSymbolService();

        /// <summary>
        /// Проверить возможность объединения двух участков для тройника
        /// </summary>
        public ValidationResult ValidateTeeToTap(TeeContext context)
        {
            // When the common check passes, curveType is guaranteed non-null for the rules below.
            var common = this.ValidateCommon(context, out var curveType);
            if (!common.IsValid)
                return common;

            var first = context.MainCurveFirst;
            var second = context.MainCurveSecond;
            // Missing main sides are skipped; only segments that exist must be straight.
            if ((first.IsValid && !first.IsLine) || (second.IsValid && !second.IsLine))
            {
                return ValidationResult.Fail(Language.GetItem("err3"));
            }

            // With both sides present they must share a type and size, otherwise err4.
            if (first.IsValid && second.IsValid)
            {
                if (first.TypeId != second.TypeId)
                {
                    return ValidationResult.Fail(Language.GetItem("err4"));
                }

                if (!AreSizesEqual(first.MepCurve, second.MepCurve))
                {
                    return ValidationResult.Fail(Language.GetItem("err4"));
                }
            }

            // Two existing segments must also be collinear; err3 is reused for this case.
            if (first.IsValid && second.IsValid &&
                !MepGeometryUtils.IsCollinearTo(first.Direction, second.Direction))
            {
                return ValidationResult.Fail(Language.GetItem("err3"));
            }

            // Turning a tee into a tap needs a tap among the type's junction rules; the type name
            // is inserted into err10.
            if (!this.junctionSymbolService.HasTapInRoutingPreferences(curveType))
            {
                return ValidationResult.Fail(string.Format(Language.GetItem("err10"), curveType.Name));
            }

            return ValidationResult.Success();
        }

        /// <summary>
        /// Проверить возможность разбора MEP-линии для ответвления
        /// </summary>
        public ValidationResult ValidateTapToTee(TapContext context)
        {
            var common = this.ValidateCommon(context, out var curveType);
            if (!common.IsValid)
                return common;

            if (!context.MainCurve.IsLine)
            {
                return ValidationResult.Fail(Language.GetItem("err3"));
            }

            // The main curve must allow being broken, otherwise err5.
            if (!context.MainCurve.MepCurve.CanBreakCurve())
            {
                return ValidationResult.Fail(Language.GetItem("err5"));
            }

            // Distances are in Revit internal units (feet), so 0.2 is about 61 mm; a tap 0.1 from
            // the start of a curve is rejected with err6.
            var distanceStart = context.TapPoint.DistanceTo(context.MainCurve.StartPoint);
            var distanceEnd = context.TapPoint.DistanceTo(context.MainCurve.EndPoint);
            if (distanceStart < 0.2 || distanceEnd < 0.2)
            {
                return ValidationResult.Fail(Language.GetItem("err6"));
            }

            // Turning a tap into a tee needs a tee among the type's junction rules.
            if (!this.junctionSymbolService.HasTeeInRoutingPreferences(curveType))
            {
                return ValidationResult.Fail(string.Format(Language.GetItem("err10"), curveType.Name));
            }

            return ValidationResult.Success();
        }

        /// <summary>
        /// Only the first end connector of each curve is compared; a curve without end connectors
        /// makes the sizes count as different.
        /// </summary>
        private static bool AreSizesEqual(MEPCurve first, MEPCurve second)
        {
            var firstConnector = FittingUtils.GetEndConnectors(first).FirstOrDefault();
            var secondConnector = FittingUtils.GetEndConnectors(second).FirstOrDefault();
            return firstConnector != null && secondConnector != null && firstConnector.IsSameSize(secondConnector);
        }

        private ValidationResult ValidateCommon(JunctionContext context, out MEPCurveType curveType)
        {
            // Set to null first so the out value is defined on every early return.
            curveType = null;

            if (!context.BranchCurve.IsLine)
            {
                return ValidationResult.Fail(Language.GetItem("err3"));
            }

            curveType = Document.GetElement(context.MainCurveTypeId) as MEPCurveType;
            if (curveType == null)
            {
                return ValidationResult.Fail(Language.GetItem("err8"));
            }

            // In a workshared model a type owned by another user cannot be changed, giving err9.
            if (!this.IsEditable(curveType))
            {
                return ValidationResult.Fail(string.Format(Language.GetItem("err9"), curveType.Name));
            }

            return ValidationResult.Success();
        }

        private bool IsEditable(Element element)
        {
            // A non-workshared model treats every element as editable; otherwise only ownership by
            // another user blocks editing.
            if (!Document.IsWorkshared)
                return true;

            var checkoutStatus = WorksharingUtils.GetCheckoutStatus(Document, element.Id);
            return checkoutStatus != CheckoutStatus.OwnedByOtherUser;
        }
    }
}
