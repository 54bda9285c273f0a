using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace miveNix.WipeOptions
{
    /// <summary>
    /// Duplicate ids collapse into one entry, because WipeId compares by Kind and ValueId rather
    /// than by reference.
    /// </summary>
    public sealed class WipeIdSet
    {
        /// <summary>
        /// Adding a key that is already present leaves the set unchanged.
        /// </summary>
        private readonly HashSet<WipeId> _ids = new HashSet<WipeId>();

        /// <summary>
        /// РљРѕР»РёС‡РµСЃС‚РІРѕ СЌР»РµРјРµРЅС‚РѕРІ РІ СЃРѕР¶РµС‚РµСЃС‚РІРµ
        /// </summary>
        public int Count => _ids.Count;

        /// <summary>
        /// РџРѕР»СѓС‡Р°РµС‚ РїРµСЂРµС‡РЅСЋ СЂР°СЃРїРѕР·РЅР°РЅРЅС‹С… СЌР»РµРјРµРЅС‚РѕРІ
        /// </summary>
        public IEnumerable<WipeId> Items => _ids;

        /// <summary>
        /// РћС‡РёС‰Р°РµС‚ СЃРѕР¶РµС‚РµСЃС‚РІРѕ
        /// </summary>
        public void Clear() => _ids.Clear();

        /// <summary>
        /// Р”РѕР±Р°РІР»СЏРµС‚ РЅРѕРІС‹Р№ СЌР»РµРјРµРЅС‚ РІ СЃРѕР¶РµС‚РµСЃС‚РІРѕ
        /// </summary>
        public void Add(WipeId wipeId) => _ids.Add(wipeId);

        /// <summary>
        /// Р”РѕР±Р°РІР»СЏРµС‚ СЌР»РµРјРµРЅС‚ Revit РІ СЃРѕР¶РµС‚РµСЃС‚РІРѕ
        /// </summary>
        public void Add(ElementId elementId) => _ids.Add(WipeId.From(elementId));

        /// <summary>
        /// Р”РѕР±Р°РІР»СЏРµС‚ СЂР°Р±РѕС‡СѓСЋ РѕР±Р»Р°СЃС‚СЊ РІ СЃРѕР¶РµС‚РµСЃС‚РІРѕ
        /// </summary>
        public void Add(WorksetId worksetId) => _ids.Add(WipeId.From(worksetId));
    }
}
