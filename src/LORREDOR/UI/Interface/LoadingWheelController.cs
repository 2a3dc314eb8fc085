/*
 * Creates an empty GameObject named LoadingWheel, either under a UI parent or at a world position,
 * and returns it.
 */
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    public class LoadingWheelController : ILoadingWheelController
    {
        public GameObject Create(Transform parentUi)
        {
            GameObject wheel = new GameObject("LoadingWheel");
            // With false, the wheel keeps its local transform values, so it is placed relative to
            // the parent.
            wheel.transform.SetParent(parentUi, false);
            return wheel;
        }

        public GameObject Create(Vector3 worldPosition)
        {
            GameObject wheel = new GameObject("LoadingWheel");
            wheel.transform.position = worldPosition;
            return wheel;
        }
    }
}
