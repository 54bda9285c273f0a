/*
 * Wraps a mechanical equipment or plumbing fixture instance and records which of these two
 * categories it belongs to, in addition to the connector lists built by the base class.
 */
using System;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using syriRix.Enums;

namespace syriRix.Models.Equipment
{
    internal class EquipmentWrapper : MepFamilyWrapper
    {
        public EquipmentWrapper(FamilyInstance familyInstance) 
            : base(familyInstance)
        {
            // The base constructor has already gathered the connectors before this check runs; an
            // instance in any other category throws ArgumentOutOfRangeException.
            if (familyInstance.Is(BuiltInCategory.OST_MechanicalEquipment))
                EquipmentType = EquipmentType.MechanicalEquipment;
            else if (familyInstance.Is(BuiltInCategory.OST_PlumbingFixtures))
                EquipmentType = EquipmentType.PlumbingFixture;
            else
                throw new ArgumentOutOfRangeException(nameof(EquipmentType), "Not allowable category of equipment family");
        }

        public EquipmentType EquipmentType { get; }
    }
}
