/*
 * Represents one placed element by its id and reads its parameters only on first access. The lazy
 * list is sorted by name with an ordinal comparer. A dictionary keyed by parameter id is built
 * from that list on first lookup and then reused. A command copies the id text to the clipboard
 * through SafeExecute.
 */
using Autodesk.Revit.DB;
using mprTypeManager.Services;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace mprTypeManager.Models
{
    public class InstanceItem : ObservableObject
    {
        private readonly Lazy<List<ParamForReadItem>> _paramItems;
        private Dictionary<long, ParamForReadItem> _paramItemsDictionary;

        public InstanceItem(Element el)
        {
            Id = el.Id;
            _paramItems = new Lazy<List<ParamForReadItem>>(() =>
            {
                OrdinalStringComparer comparer = new OrdinalStringComparer();
                return RevitServices
                    .GetParametersInstances(el)
                    .OrderBy(p => p.Name, comparer)
                    .ToList();
            });
        }

        /// <summary>
        /// ToDictionary throws if two parameter items share an id.
        /// </summary>
        public Dictionary<long, ParamForReadItem> ParamItemsDictionary => _paramItemsDictionary
               ?? (_paramItemsDictionary = ParamItems.ToDictionary(p => p.Id, p => p));

        public List<ParamForReadItem> ParamItems => _paramItems.Value;

        public ElementId Id { get; }

        public ICommand CopyIdToClipboardCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            ClipboardUtils.CopyToClipboard(Id.ToString());
        }));
    }
}
