// Stand-in for UnityEngine.Behaviour (Unity engine): a component that can be enabled or disabled.
using System;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        [NonSerialized] internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    (this as MonoBehaviour)?.UpdateEnabled();
                }
            }
        }
    }
}
