/*
 * Shows a localized two-label switch for the camera's flat and standard views, hidden until
 * UIMainController reports the FlatViewSwitch toggle as on. While shown, it listens for FOV
 * changes and sets the switch to whichever mode the camera is in. When the user picks a state, the
 * matching mode is applied to the main camera.
 */
using LORREDOR.UI.Interface;
using UnityEngine.UIElements;

public class FlatViewSwitch : VisualElement
{
    private const string _flatViewButtonLocKey = "flatViewSwitch.flatViewLabel";
    private const string _standardViewButtonLocKey = "flatViewSwitch.standardViewLabel";
    
    private ThreeStateSwitch _threeStateSwitch;
    
    public FlatViewSwitch()
    {
        this.style.alignItems = Align.Center;
        this.pickingMode = PickingMode.Ignore;
        // Starts hidden, so only the toggle event can make it visible.
        this.style.display = DisplayStyle.None;
        
        var flatViewLabel = Localizer.GetInstance().Localize(_flatViewButtonLocKey);
        var standardViewLabel = Localizer.GetInstance().Localize(_standardViewButtonLocKey);
        _threeStateSwitch = new ThreeStateSwitch(flatViewLabel, standardViewLabel, OnStateSwitched);       
        Add(_threeStateSwitch);
        UIMainController.Instance.OnToggleChanged += (toggleName, state) =>
        {
            if (toggleName == ToggleName.FlatViewSwitch)
            {
                SetActive(state);
            }
        };
    }
    
    private void SetActive(bool state)
    {
        if (state)
        {
            this.style.display = DisplayStyle.Flex;
            // Listening only while visible keeps a hidden switch from tracking the camera, and the
            // immediate call syncs it without waiting for a change.
            UIMainController.OnFovChanged += UpdateSwitchUI;
            UpdateSwitchUI();
        }
        else
        {
            UIMainController.OnFovChanged -= UpdateSwitchUI;
            this.style.display = DisplayStyle.None;
        }
    }

    private void UpdateSwitchUI()
    {
        // Flat view is checked before standard view, and any other camera state falls through to
        // FOV.
        if (CameraController.Main.IsInFlatView())
        {
            _threeStateSwitch.SetState(ThreeStateSwitch.State.FlatView, false);
        }
        else if (CameraController.Main.IsInStandardView())
        {
            _threeStateSwitch.SetState(ThreeStateSwitch.State.StandardView, false);
        }
        else
        {
            _threeStateSwitch.SetState(ThreeStateSwitch.State.FOV, false);
        }
    }
    
    private void OnStateSwitched(ThreeStateSwitch.State state)
    {
        // Choosing FOV has no case here, so it leaves the camera unchanged.
        switch (state)
        {
            case ThreeStateSwitch.State.FlatView:
                CameraController.Main.SetFlatView(true);
                break;
            case ThreeStateSwitch.State.StandardView:
                CameraController.Main.SetStandardView(true);
                break;
        }
    }
}
