/*
 * Exposes a settable local scale plus a Scale call taking a local-scale vector.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Items.Behaviours
{
    public interface IScalable
    {
        Vector3 LocalScale { get; set; }

        void Scale(Vector3 localScale);
    }
}
