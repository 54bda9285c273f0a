/*
 * Runs an interactive Revit command that aligns a set of parallel ducts or pipes to points the
 * user picks, one pick per round. Execute collects the curve wrappers and a support curve, checks
 * section views and shows a settings window. It then keeps calling MultiAlignProcess until the
 * user cancels a pick or no wrappers remain. Each round may replace the shared _mepCurveElWrappers
 * list and the ref support curve, so the next round works on the result of the previous one. When
 * the loop ends, SelectMepCurves selects the curves that still exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprMEPAlign.DataContexts;
using mprMEPAlign.Models;
using mprMEPAlign.Services;
using mprMEPAlign.Views;
using static ModPlusAPI.Language;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace mprMEPAlign.Commands
{
    /// <summary>
    /// Команда выравнивания MEP элементов (воздуховодов и труб)
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class MultiAlignMepCurvesCommand : IExternalCommand
    {
        /// <summary>
        /// One service instance is reused for every round, so MultiAlignProcess can ask it for the
        /// earlier wrappers after a commit is rolled back.
        /// </summary>
        private readonly MultiAlignMepCurvecesService _multiAlignService = new MultiAlignMepCurvecesService();
        private UIDocument _uiDoc;
        private Document _doc;
        private View _activeView;
        /// <summary>
        /// Working set shared by Execute, MultiAlignProcess and SelectMepCurves. Rounds may replace
        /// it with a new list, and the loops stop once it is empty.
        /// </summary>
        private List<MepCurveElWrapper> _mepCurveElWrappers;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance, 3);
            try
            {
                _uiDoc = commandData.Application.ActiveUIDocument;
                _doc = _uiDoc.Document;
                _activeView = _uiDoc.ActiveView;
                var mepCurveService = new DistanceBetweenMepCurvesService()
                {
                    SelectionFilter =
                    {
                        FreeConnectors = true
                    }
                };
                // The selection filter accepts only curves with free connectors. A null result
                // ends the command as cancelled.
                _mepCurveElWrappers = mepCurveService.GetParallelMepWrappers(false);
                if (_mepCurveElWrappers == null)
                    return Result.Cancelled;
                var mepCurveWrapper = mepCurveService.GetSupportMepCurve(_mepCurveElWrappers);
                // In a section view the command goes on only if the service reports every curve as
                // parallel to the section.
                if (_activeView is ViewSection)
                    if (!_multiAlignService.IsAllCurvesParallelToSection(_mepCurveElWrappers))
                        return Result.Cancelled;
                var viewModel = new MultiAlignMepCurvesContext();
                var win = new MultiAlignMepCurvesWindow { DataContext = viewModel };
                if (win.ShowModal() == false)
                    return Result.Cancelled;
                // limitAngles stays null when angle limiting is off. Otherwise it holds the angles
                // of the checked items, so two checked items give a two-element list.
                List<double> limitAngles = null;
                if (viewModel.UserConfig.IsLimitedAngle)
                    limitAngles =
                       viewModel.UserConfig.AngleItems.Where(a => a.IsChecked).Select(a => a.Angle).ToList();
                // Group mode wraps every round in one TransactionGroup, so the whole session
                // becomes a single undo step. The loop ends only by return or by an exception such
                // as a cancelled pick, and finally still assimilates the group and selects the
                // curves.
                if (viewModel.UserConfig.IsGroupTransaction)
                {
                    using (var transGroup = new TransactionGroup(_doc, GetPluginLocalName(ModPlusConnector.Instance.Name, 3)))
                    {
                        transGroup.Start();
                        try
                        {
                            while (true)
                            {
                                if (_mepCurveElWrappers.Count < 1)
                                    return Result.Cancelled;
                                MultiAlignProcess(limitAngles, ref mepCurveWrapper);
                            }
                        }
                        finally
                        {
                            transGroup.Assimilate();
                            SelectMepCurves();
                        }
                    }
                }

                // Reached only when group mode is off, because the block above never falls
                // through. Each round gets its own TransactionGroup, giving one undo step per
                // pick.
                try
                {
                    while (true)
                    {
                        if (_mepCurveElWrappers.Count < 1)
                            return Result.Cancelled;
                        using (var transGroup = new TransactionGroup(_doc, GetPluginLocalName(ModPlusConnector.Instance.Name, 3)))
                        {
                            transGroup.Start();
                            MultiAlignProcess(limitAngles, ref mepCurveWrapper);
                            transGroup.Assimilate();
                        }
                    }
                }
                finally
                {
                    SelectMepCurves();
                }
            }
            catch (System.OperationCanceledException)
            {
                // Cancelling a point pick is the normal way out of the loop, so it reports success
                // and the rounds already committed stay.
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Performs one round: it picks a base point, then aligns in an "Align" transaction. It
        /// updates _mepCurveElWrappers and supportCurve in place for the next round.
        /// </summary>
        private void MultiAlignProcess(List<double> userAngles, ref MepCurveElWrapper supportCurve)
        {
            XYZ basePoint;
            // PickPoint needs a work plane, so section views and ceiling plans get a temporary
            // sketch plane through the view origin with the view direction as its normal.
            if (_activeView is ViewSection || _activeView.ViewType == ViewType.CeilingPlan)
            {
                using (var transVirtualElement = new Transaction(_doc, "Temp Set Workplane"))
                {
                    transVirtualElement.Start();
                    var plane = Plane.CreateByNormalAndOrigin(_activeView.ViewDirection, _activeView.Origin);
                    var sketchPlane = SketchPlane.Create(_doc, plane);
                    _doc.ActiveView.SketchPlane = sketchPlane;

                    // If the pick is cancelled, the exception leaves this transaction uncommitted,
                    // and disposing it discards the temporary plane. A successful pick deletes the
                    // plane before commit.
                    basePoint = _uiDoc.Selection.PickPoint(ObjectSnapTypes.Intersections, GetItem("t4"));

                    _doc.Delete(sketchPlane.Id);
                    transVirtualElement.Commit();
                }
            }
            else
            {
                basePoint = _uiDoc.Selection.PickPoint(GetItem("t4"));
            }

            using (var trans = new Transaction(_doc, "Align"))
            {
                try
                {
                    trans.Start();
                    // Both branches first call CheckAngleAndCheckCancellation. A null list makes
                    // the branch run its own action: CreateMepCurves when IsAlignEnds holds,
                    // EndAlign otherwise. A non-null result directly replaces the list and the
                    // support curve.
                    if (_multiAlignService.IsAlignEnds(_mepCurveElWrappers, basePoint))
                    {
                        var (newMepCurveWrappers, newSupportCurveItem) = _multiAlignService.CheckAngleAndCheckCancellation(_mepCurveElWrappers, basePoint);
                        if (newMepCurveWrappers == null)
                        {
                            _mepCurveElWrappers = _multiAlignService.CreateMepCurves(_mepCurveElWrappers, ref supportCurve, basePoint, userAngles);
                        }
                        else
                        {
                            _mepCurveElWrappers = newMepCurveWrappers;
                            supportCurve = newSupportCurveItem;
                        }
                    }
                    else
                    {
                        var (newMepCurveWrappers, newSupportCurveItem) = _multiAlignService.CheckAngleAndCheckCancellation(_mepCurveElWrappers, basePoint);
                        if (newMepCurveWrappers == null)
                        {
                            _multiAlignService.EndAlign(_mepCurveElWrappers, basePoint);
                        }
                        else
                        {
                            _mepCurveElWrappers = newMepCurveWrappers;
                            supportCurve = newSupportCurveItem;
                        }
                    }

                    trans.Commit();
                    // Commit can end with the transaction rolled back. The list and support curve
                    // are then reset from the service so they again match the model.
                    if (trans.GetStatus() == TransactionStatus.RolledBack)
                    {
                        var (newMepCurveWrappers, newSupportCurveItem) = _multiAlignService.GetOldMepCurveWrappers();
                        _mepCurveElWrappers = newMepCurveWrappers;
                        supportCurve = newSupportCurveItem;
                    }
                }
                catch
                {
                    // Exceptions from the alignment step are swallowed after the rollback, so the
                    // loop in Execute moves on to the next pick.
                    trans.RollBack();
                }
            }
        }

        /// <summary>
        /// Выделение воздуховодов
        /// </summary>
        private void SelectMepCurves()
        {
            if (_mepCurveElWrappers == null)
                return;
            var ids = new List<ElementId>();
            foreach (var curveWrapper in _mepCurveElWrappers)
            {
                var id = curveWrapper.Id;
                // Ids whose element can no longer be found are skipped. The selection is left
                // untouched when no ids remain.
                var element = _doc.GetElement(id);
                if (element is not null)
                    ids.Add(id);
            }

            if (ids.Count > 0)
                _uiDoc.Selection.SetElementIds(ids);
        }
    }
}
