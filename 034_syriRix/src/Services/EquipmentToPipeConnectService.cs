/*
 * Handles equipment items in list order inside one TransactionGroup, so their transactions merge
 * into a single undo step on Assimilate. Each item gets its own transaction, and a failure is
 * logged against that item rather than stopping the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using syriRix.Models.Equipment;
using syriRix.Models.MepCurves;
using ModPlusAPI.Enums;

namespace syriRix.Services
{
    internal class EquipmentToPipeConnectService : BaseConnectService
    {
        private readonly IList<EquipmentWrapper> _equipments;
        private readonly IList<PipeWrapper> _pipes;

        public EquipmentToPipeConnectService(IList<EquipmentWrapper> equipments, IList<PipeWrapper> pipes)
        {
            _equipments = equipments;
            _pipes = pipes;
        }

        public override void Connect(Abstractions.ISettings settings)
        {
            using (TransactionGroup tg = new TransactionGroup(Document, "Connect"))
            {
                tg.Start();

                foreach (var equipment in _equipments)
                {
                    ConnectEquipment(equipment);
                }

                tg.Assimilate();
            }
        }

        private void ConnectEquipment(EquipmentWrapper equipment)
        {
            try
            {
                using (Transaction tr = new Transaction(Document, "Connect equipment"))
                {
                    // If anything throws before Commit, leaving the using block disposes the
                    // started transaction, which rolls it back.
                    tr.Start();

                    // If there are no unused connectors, First throws and the catch below records
                    // the error for this equipment.
                    var connector = equipment.UnusedConnectors.First();

                    tr.Commit();
                }
            }
            catch (Exception exception)
            {
                // The error is tagged with the equipment Id so the result list points to the
                // failing element.
                ResultService.Add(
                    $"Failed connect equipment: {exception.Message}",
                    equipment.Id.ToString(),
                    ResultItemType.Error);
            }
        }
    }
}
