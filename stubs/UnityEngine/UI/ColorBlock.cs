// Stand-in for UnityEngine.UI.ColorBlock (Unity UI): the state colours of a selectable.
using System;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
    }
}
