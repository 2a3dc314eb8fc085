/*
 * Creates each popup as a new GameObject holding a PopupWindow that is initialized with its
 * context and skin, and logs its title and text.
 */
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    public class PopupController : IPopupController
    {
        public GameObject DisplayPopup(PopupContext context, PopupSkin skin = PopupSkin.Default)
        {
            Logger.Log("Popup " + skin + " : " + context.title + " - " + context.text + "\n");

            GameObject popupObject = new GameObject("Popup" + skin);
            // The caller gets the GameObject and can destroy it to dismiss the popup without
            // running any callback.
            popupObject.AddComponent<PopupWindow>().Init(context, skin);
            return popupObject;
        }
    }
}
