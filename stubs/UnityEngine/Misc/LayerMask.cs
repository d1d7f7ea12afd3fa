// Stand-in for UnityEngine's LayerMask (engine not present): an int bit mask plus the project's layer
// name table (Default 0, TransparentFX 1, Ignore Raycast 2, Water 4, UI 5, Terrain 8, Character 9,
// Enemy 10, Phased 11; unknown names give -1).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "Terrain", 8 },
            { "Character", 9 },
            { "Enemy", 10 },
            { "Phased", 11 },
        };

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && s_layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }
}
