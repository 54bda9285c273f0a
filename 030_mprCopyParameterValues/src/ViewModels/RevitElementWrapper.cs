/*
 * Wraps a Revit element for display and parameter picking. On construction it reads the id, a
 * display name and the category name, and builds sorted lists of the instance and type parameter
 * names. Each list starts with a pseudo entry, ID or TypeID, placed ahead of the sorted real
 * names. SelectedParameterName is the only value that changes afterwards and raises change
 * notification.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace mprCopyParameterValues.ViewModels
{
    /// <summary>
    /// Revit element wrapper
    /// </summary>
    public class RevitElementWrapper : ObservableObject
    {
        private string _selectedParameterName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitElementWrapper"/> class.
        /// </summary>
        /// <param name="element">Element</param>
        public RevitElementWrapper(Element element)
        {
            // Element is set first because GetName and FillParametersNames both read it.
            Element = element;
            // With Id 101, category Doors and name "Door: 900x2100", DisplayName reads "[101]
            // Doors: Door: 900x2100".
            Id = element.Id.IntegerValue;
            Name = GetName();
            CategoryName = element.Category.Name;
            FillParametersNames();
        }

        /// <summary>
        /// Element
        /// </summary>
        public Element Element { get; }

        /// <summary>
        /// Element id
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Element name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Element category name
        /// </summary>
        public string CategoryName { get; }

        /// <summary>
        /// Display name
        /// </summary>
        public string DisplayName => $"[{Id}] {CategoryName}: {Name}";

        /// <summary>
        /// Instance parameters names
        /// </summary>
        public List<string> InstanceParametersNames { get; private set; }

        /// <summary>
        /// Type parameters names
        /// </summary>
        public List<string> TypeParametersNames { get; private set; }

        /// <summary>
        /// Selected parameter name
        /// </summary>
        public string SelectedParameterName
        {
            get => _selectedParameterName;
            set
            {
                if (_selectedParameterName == value)
                    return;
                _selectedParameterName = value;
                OnPropertyChanged(nameof(SelectedParameterName));
            }
        }

        private string GetName()
        {
            if (Element is FamilyInstance familyInstance)
            {
                // A family instance shows family and type names, e.g. family Door with type
                // 900x2100 gives "Door: 900x2100"; other elements use Element.Name.
                return familyInstance.Symbol.FamilyName + ": " + familyInstance.Symbol.Name;
            }

            return Element.Name;
        }

        private void FillParametersNames()
        {
            InstanceParametersNames = new List<string>();
            TypeParametersNames = new List<string>();
            // Names are added as found, so two parameters with the same definition name appear
            // twice.
            foreach (Parameter parameter in Element.Parameters)
            {
                InstanceParametersNames.Add(parameter.Definition.Name);
            }

            InstanceParametersNames.Sort();

            // Inserted after sorting so that ID stays first whatever the real names are.
            InstanceParametersNames.Insert(0, "ID");
            // An element without a type leaves TypeParametersNames empty, without the TypeID
            // entry.
            if (Element.GetTypeId() != ElementId.InvalidElementId)
            {
                foreach (Parameter parameter in Element.Document.GetElement(Element.GetTypeId()).Parameters)
                {
                    TypeParametersNames.Add(parameter.Definition.Name);
                }

                TypeParametersNames.Sort();
                TypeParametersNames.Insert(0, "TypeID");
            }
        }
    }
}
