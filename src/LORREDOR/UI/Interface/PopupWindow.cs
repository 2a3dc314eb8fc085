using System;
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// A displayed popup: its buttons call the answers of its context and close it.
    /// </summary>
    public class PopupWindow : MonoBehaviour
    {
        public PopupContext Context { get; private set; }
        public PopupSkin Skin { get; private set; }

        public void Init(PopupContext context, PopupSkin skin)
        {
            Context = context;
            Skin = skin;
        }

        /// <summary>Ok or Yes button.</summary>
        public void Ok()
        {
            Answer(Context.okCallback);
        }

        /// <summary>Cancel, No or close button.</summary>
        public void Cancel()
        {
            Answer(Context.cancelCallback);
        }

        /// <summary>Alternative button (e.g. quit without saving).</summary>
        public void Alt()
        {
            Answer(Context.altCallback);
        }

        private void Answer(Action callback)
        {
            // Destroy only takes effect at the end of the frame, so the callback still runs on a
            // live popup.
            Destroy(gameObject);
            callback?.Invoke();
        }
    }
}
