/*
 * Controls two inspector surfaces: a popup built at a screen position with width, title and target
 * object, optional destroy and validate callbacks and a non-modal default, later disposed; and a
 * panel built from an InspectableObject, then refreshed or cleared.
 */
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    public interface IInspectorPopupController
    {
        ObjectInspector CreateInspectorPopup(Vector2 screenPosition, int width, string title, object objectToInspect, System.Action onDestroy = null,
            System.Action onValidate = null, bool modal = false);
        void DisposeInspectorPopup();
        void CreateInspectorPanel(InspectableObject inspectable);
        void RefreshInspectorPanel();

        void ClearInspectorPanel();
    }

}
