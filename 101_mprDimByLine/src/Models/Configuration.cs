/*
 * Holds a named set of category handlers with a Guid identity and raises change notification only
 * for Name. AddMissedHandlers tops the list up to one handler per CategoryHandlerName and reorders
 * it by display name. SetFrom copies user choices from another configuration into matching
 * handlers, and Clone copies the configuration with the same Id and cloned handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mprDimByLine.Enum;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace mprDimByLine.Models 
{
    public class Configuration : ObservableObject, ICloneable<Configuration>
    {
        private string _name;

        public Configuration()
        {
            Id = Guid.NewGuid();
            CategoryHandlers = new List<CategoryHandler>();
        }

        public Guid Id { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public List<CategoryHandler> CategoryHandlers { get; set; }
        
        public void AddMissedHandlers()
        {
            var cats = System.Enum.GetValues(typeof(CategoryHandlerName))
                .OfType<CategoryHandlerName>()
                .ToList();
            for (var i = 0; i < cats.Count; i++)
            {
                var cat = cats[i];
                var item = CategoryHandlers.FirstOrDefault(h => h.Name == cat);
                if (item == null)
                {
                    // The enum index serves as the insert position only while it lies within the
                    // list; otherwise the handler is appended. For example, a list of 3 handlers
                    // missing the value at index 5 gets it at the end. The sort below fixes the
                    // final order either way.
                    if (i > CategoryHandlers.Count - 1)
                        CategoryHandlers.Add(new CategoryHandler { Name = cat });
                    else
                        CategoryHandlers.Insert(i, new CategoryHandler { Name = cat });
                }
            }

            // Ordinal comparison orders by character codes, not culture rules.
            CategoryHandlers.Sort((h1, h2) => string.Compare(h1.Definition.DisplayName, h2.Definition.DisplayName, StringComparison.Ordinal));
        }

        public void SetFrom(Configuration otherConfiguration)
        {
            Name = otherConfiguration.Name;
            foreach (var otherCategoryHandler in otherConfiguration.CategoryHandlers)
            {
                // First throws InvalidOperationException when this configuration lacks a handler
                // of that name. Handlers present here but absent from the other configuration stay
                // unchanged.
                var item = CategoryHandlers.First(c => c.Name == otherCategoryHandler.Name);
                item.BySideFaces = otherCategoryHandler.BySideFaces;
                item.ByCenter = otherCategoryHandler.ByCenter;
                item.DimIt = otherCategoryHandler.DimIt;
            }
        }

        /// <summary>
        /// The copy keeps the same Id, so it still identifies the original configuration.
        /// </summary>
        public Configuration Clone()
        {
            return new Configuration
            {
                Id = Id,
                Name = Name,
                CategoryHandlers = CategoryHandlers.Select(h => h.Clone()).ToList()
            };
        }
    }
}
