namespace syriRix.Enums
{
    /// <summary>
    /// Category of equipment that is connected to pipes
    /// </summary>
    internal enum EquipmentType
    {
        /// <summary>
        /// Mechanical equipment
        /// </summary>
        MechanicalEquipment,

        /// <summary>
        /// Plumbing fixture
        /// </summary>
        PlumbingFixture
    }
}
