/*
 * Shows a popup from a PopupContext, Default skin unless given, returning its GameObject.
 */
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    public interface IPopupController
    {
        GameObject DisplayPopup(PopupContext context, PopupSkin skin = PopupSkin.Default);
    }
}
