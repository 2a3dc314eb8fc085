// Stand-in for UnityEngine.LayerMask (Unity engine); project layers (8..31) are filled in by the host through SetLayerName.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A static 32-slot name table serves every mask; layers 0, 1, 2, 4 and 5 start named, and
    /// others read as empty until set.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] s_LayerNames = new string[32];

        static LayerMask()
        {
            s_LayerNames[0] = "Default";
            s_LayerNames[1] = "TransparentFX";
            s_LayerNames[2] = "Ignore Raycast";
            s_LayerNames[4] = "Water";
            s_LayerNames[5] = "UI";
        }

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static void SetLayerName(int layer, string layerName)
        {
            s_LayerNames[layer] = layerName;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_LayerNames.Length)
                return string.Empty;
            return s_LayerNames[layer] ?? string.Empty;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            return Array.IndexOf(s_LayerNames, layerName);
        }
    }
}
