/*
 * Plain value holder for a POI's volume counts and living zombie count.
 */
using UnityEngine;

namespace POIScourgeLite
{
    public struct LitePOIStats
    {
        public int TotalVolumes;
        public int ActiveVolumes;
        public int AliveZombies;
    }
}
