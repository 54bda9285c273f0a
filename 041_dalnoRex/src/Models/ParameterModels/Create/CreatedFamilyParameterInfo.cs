using dalnoRex.Abstractions;
using Autodesk.Revit.DB;

namespace dalnoRex.Models.ParameterModels.Create
{
    /// <summary>
    /// Информация о созданном параметре
    /// </summary>
    public class CreatedFamilyParameterInfo
    {
        /// <inheritdoc />
        public CreatedFamilyParameterInfo(
            string familyName,
            FamilyParameter familyParameter,
            bool exist,
            IFamilyParameterValue value)
        {
            FamilyName = familyName;
            // Reads the name from the definition right away, so familyParameter must not be null.
            Name = familyParameter.Definition.Name;
            FamilyParameter = familyParameter;
            // True when the parameter was already in the family rather than newly created.
            Exist = exist;
            Value = value;
        }

        /// <summary>
        /// Имя семейства
        /// </summary>
        public string FamilyName { get; }
        
        /// <summary>
        /// Имя параметра
        /// </summary>
        public string Name { get; }
        
        /// <summary>
        /// Параметр семейства
        /// </summary>
        public FamilyParameter FamilyParameter { get; }
        
        /// <summary>
        /// Значение параметра уже существует
        /// </summary>
        public bool Exist { get; }
        
        /// <summary>
        /// Значение
        /// </summary>
        public IFamilyParameterValue Value { get; }
    }
}
