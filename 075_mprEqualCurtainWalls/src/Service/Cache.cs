using System.Collections.Generic;

namespace mprEqualCurtainWalls.Service
{
    /// <summary>
    /// Кэш для основного окна
    /// </summary>
    public class Cache
    {
        /// <summary>
        /// Keyed by document hash code; entries are never removed, so each stays for the life of
        /// this cache.
        /// </summary>
        private readonly Dictionary<int, CurtainWallComparison> _curtainWallComparisons = new Dictionary<int, CurtainWallComparison>();

        /// <summary>
        /// Получить экземпляр <see cref="CurtainWallComparison"/> для документа <paramref name="hashCode"/>
        /// </summary>
        /// <param name="hashCode">Хэш документа</param>
        public CurtainWallComparison GetCurtainWallComparison(int hashCode)
        {
            // The first request for a hash code creates an empty comparison; later requests return
            // the same instance.
            if (!_curtainWallComparisons.ContainsKey(hashCode))
            {
                _curtainWallComparisons.Add(hashCode, new CurtainWallComparison());
            }

            return _curtainWallComparisons[hashCode];
        }
    }
}
