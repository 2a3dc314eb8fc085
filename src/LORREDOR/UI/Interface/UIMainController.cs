/*
 * Single entry point of the user interface, reached through Instance, which creates the component
 * on first use. It holds observable modes, named actions with optional activation checks, boolean
 * toggles, the popup and panel controllers, and the mouse cursor. Callers register one listener
 * per edit mode or action; setting editMode runs the matching listener, and TriggerAction fires an
 * action only when its activation function allows it. Its LateUpdate closes the cursor's frame, so
 * mouse deltas read in Update cover exactly one frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Entry point of the user interface: modes, tool buttons, actions, toggles, popups and the controllers of the panels.
    /// </summary>
    public class UIMainController : MonoBehaviour
    {
        /// <summary>
        /// Cleared in OnDestroy, so Instance builds a new controller after the current one is
        /// destroyed.
        /// </summary>
        private static UIMainController s_instance;
        /// <summary>
        /// Written by SetScreenSize.
        /// </summary>
        private static int s_screenWidth;
        private static int s_screenHeight;

        public static event Action OnFovChanged;

        /// <summary>
        /// Read from Screen once, when the class is first used, and only changed afterwards by
        /// whoever sets them.
        /// </summary>
        public static int RealScreenWidth { get; set; } = Screen.width;
        public static int RealScreenHeight { get; set; } = Screen.height;

        public ObservableValue<InterfaceMode> interfaceMode = new ObservableValue<InterfaceMode>();
        public ObservableValue<EditMode> editMode = new ObservableValue<EditMode>();
        public ObservableValue<bool> uiEnabled = new ObservableValue<bool>();
        public ObservableValue<ApplicationRights> applicationRights = new ObservableValue<ApplicationRights>();

        public event Action<ToggleName, bool> OnToggleChanged;

        /// <summary>
        /// One entry per key: registering again for the same key replaces the earlier listener.
        /// </summary>
        private readonly Dictionary<EditMode, Action> m_editModeListeners = new Dictionary<EditMode, Action>();
        private readonly Dictionary<ActionName, Action> m_actionListeners = new Dictionary<ActionName, Action>();
        private readonly Dictionary<ActionName, Func<bool>> m_activationFunctions = new Dictionary<ActionName, Func<bool>>();
        private readonly Dictionary<ToggleName, bool> m_toggleStates = new Dictionary<ToggleName, bool>();

        private readonly MouseCursor m_cursor = new MouseCursor();
        private readonly IPopupController m_popupController = new PopupController();

        public static UIMainController Instance
        {
            get
            {
                // Unity's equality also treats a destroyed instance as null, so a new GameObject
                // is made in that case too.
                if (s_instance == null)
                {
                    s_instance = new GameObject("UIMainController").AddComponent<UIMainController>();
                }
                return s_instance;
            }
        }

        public IMouseCursor Cursor
        {
            get { return m_cursor; }
        }

        public ILibraryController LibraryController { get; } = new LibraryController();
        public ILoadingWheelController LoadingWheelController { get; } = new LoadingWheelController();
        public IMeasureLabelController MeasureLabelController { get; } = new MeasureLabelController();

        /// <summary>True while the pointer is over a panel of the user interface.</summary>
        public bool DidAnyPointerHitUI { get; set; }

        private void Awake()
        {
            // A second controller removes only its own component, leaving its GameObject in place.
            if (s_instance != null && s_instance != this)
            {
                Logger.LogError("UI main controller must be a singleton!\n");
                Destroy(this);
                return;
            }
            s_instance = this;
            // Edit mode listeners only run once this subscription exists, so a controller that
            // never woke up ignores editMode changes.
            editMode.OnValueChanged += OnEditModeChanged;
        }

        private void LateUpdate()
        {
            // Runs after all Update calls, so MouseDeltaPosition read during Update measures one
            // frame's movement.
            m_cursor.EndFrame();
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }

        /// <summary>
        /// Static, so listeners stay attached across controller instances.
        /// </summary>
        public static void FireFovChanged()
        {
            OnFovChanged?.Invoke();
        }

        /// <summary>
        /// Size of the screen the user interface is laid out for.
        /// </summary>
        public static void SetScreenSize(int width, int height)
        {
            s_screenWidth = width;
            s_screenHeight = height;
        }

        public static void LocalizeAllTextFields(GameObject root)
        {
            // The true argument includes inactive children; each field's current text is taken as
            // a key and replaced by its translation.
            foreach (Text textField in root.GetComponentsInChildren<Text>(true))
            {
                textField.text = Instance.Localize(textField.text);
            }
        }

        public string Localize(string key)
        {
            Localizer localizer = Localizer.GetInstance();
            // Without a localizer the key itself is shown.
            return localizer != null ? localizer.Localize(key) : key;
        }

        public bool IsMouseOverScreen()
        {
            Vector3 mousePosition = Input.mousePosition;
            // Unity's mouse coordinates start at the bottom-left corner, so the screen runs from 0
            // inclusive to its width or height exclusive.
            return mousePosition.x >= 0 && mousePosition.y >= 0 && mousePosition.x < Screen.width && mousePosition.y < Screen.height;
        }

        public void SetEditModeListener(EditMode mode, Action listener)
        {
            m_editModeListeners[mode] = listener;
        }

        public void SetActionListener(ActionName action, Action listener)
        {
            m_actionListeners[action] = listener;
        }

        public void SetActivationFunction(ActionName action, Func<bool> isActive)
        {
            m_activationFunctions[action] = isActive;
        }

        /// <summary>
        /// True if the button of the action is active.
        /// </summary>
        public bool IsActionActive(ActionName action)
        {
            Func<bool> isActive;
            // An action without an activation function, or with a null one, counts as active.
            return !m_activationFunctions.TryGetValue(action, out isActive) || isActive == null || isActive();
        }

        /// <summary>
        /// Fire an action as its button does; false if the button is inactive or nothing listens to it.
        /// </summary>
        public bool TriggerAction(ActionName action)
        {
            Action listener;
            // The activation check runs first, so an inactive action is refused even when a
            // listener exists.
            if (!IsActionActive(action) || !m_actionListeners.TryGetValue(action, out listener) || listener == null)
            {
                Logger.LogWarning("Action " + action + " is not available\n");
                return false;
            }
            listener();
            return true;
        }

        public void TriggerToggle(ToggleName toggle, bool state)
        {
            m_toggleStates[toggle] = state;
            OnToggleChanged?.Invoke(toggle, state);
        }

        public void TriggerToggle(ToggleName toggle)
        {
            // A toggle never set reads as false, so the first call without a state turns it on.
            TriggerToggle(toggle, !GetToggleState(toggle));
        }

        public bool GetToggleState(ToggleName toggle)
        {
            bool state;
            return m_toggleStates.TryGetValue(toggle, out state) && state;
        }

        public GameObject DisplayPopup(PopupContext context, PopupSkin skin)
        {
            return m_popupController.DisplayPopup(context, skin);
        }

        private void OnEditModeChanged(EditMode mode)
        {
            Action listener;
            // A mode with no registered listener is ignored.
            if (m_editModeListeners.TryGetValue(mode, out listener))
            {
                listener?.Invoke();
            }
        }
    }
}
