using Autodesk.Revit.DB;

namespace miveNix.WipeOptions
{
    /// <summary>
    /// Неизменяемый строковый идентификатор (В„–) РѕР±СЉРµРєС‚Р° РјРѕРґРµР»Рё РґР»СЏ СЃРµСЂРёР°Р»РёР·Р°С†РёРё РјРµР¶РґСѓ СЃРµСЃСЃРёСЏРјРё Revit
    /// </summary>
    public sealed class WipeId
    {
        /// <summary>
        /// The private constructor means keys can only be made through the From overloads.
        /// </summary>
        private WipeId(WipeIdKind kind, long valueId)
        {
            Kind = kind;
            ValueId = valueId;
        }

        /// <summary>
        /// Р РѕРґ (В„‚ймРµРЅС‚ РёР»Рё СЂР°Р±РѕС‡Р°СЏ РѕР±Р»Р°СЃС‚СЊ)
        /// </summary>
        public WipeIdKind Kind { get; }

        /// <summary>
        /// Р§РёСЃР»РѕРІРѕРµ Р·РЅР°С‡РµРЅРёРµ ElementId / WorksetId
        /// </summary>
        public long ValueId { get; }

        /// <summary>
        /// РЎРѕР·РґР°С‘С‚ РєР»СЋС‡ РґР»СЏ СЌР»РµРјРµРЅС‚Р°
        /// </summary>
        public static WipeId From(ElementId elementId)
        {
            return new WipeId(WipeIdKind.Element, elementId.IntegerValue);
        }

        /// <summary>
        /// РЎРѕР·РґР°С‘С‚ РєР»СЋС‡ РґР»СЏ СЂР°Р±РѕС‡РµР№ РѕР±Р»Р°СЃС‚Рё
        /// </summary>
        public static WipeId From(WorksetId worksetId) => new WipeId(WipeIdKind.Workset, worksetId.IntegerValue);

        /// <summary>
        /// Р’РѕСЃСЃС‚Р°РЅР°РІР»РёРІР°РµС‚ ElementId РґР»СЏ С‚РµРєСѓС‰РµР№ СЃРµСЃСЃРёРё
        /// </summary>
        public ElementId AsElementId()
        {
            // Values stored by From come from an int IntegerValue, so this cast returns them
            // unchanged.
            return new ElementId((int)ValueId);
        }

        /// <summary>
        /// Р’РѕСЃСЃС‚Р°РЅР°РІР»РёРІР°РµС‚ WorksetId РґР»СЏ С‚РµРєСѓС‰РµР№ СЃРµСЃСЃРёРё
        /// </summary>
        public WorksetId AsWorksetId() => new WorksetId((int)ValueId);

        /// <summary>
        /// An element and a workset with the same number are different keys, because Kind is
        /// compared too.
        /// </summary>
        public bool Equals(WipeId other) => other != null && Kind == other.Kind && ValueId == other.ValueId;

        public override bool Equals(object obj) => obj is WipeId wipeId && Equals(wipeId);

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-add wrap on overflow instead of throwing in a checked
            // build.
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (int)Kind;
                hash = hash * 31 + ValueId.GetHashCode();
                return hash;
            }
        }
    }
}
