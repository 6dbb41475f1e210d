/*
 * Plain mutable holder grouping a position, tier, key, NavObject and chunk key, with no behavior.
 */
using UnityEngine;

namespace POIScourgeLite
{
    public class UnclearedPOIData
    {
        public Vector3 pos;
        public int tier;
        public string key;
        public NavObject nav;
        public long chunkKey;
    }
}
