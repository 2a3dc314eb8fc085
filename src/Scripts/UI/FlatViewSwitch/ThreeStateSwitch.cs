/*
 * Tracks which of three states a UI switch element is in, starting at StandardView. It reports a
 * change to the callback given at construction only when SetState is asked to notify.
 */
using System;
using UnityEngine.UIElements;

/// <summary>
/// A switch between two labelled states and a third one between them.
/// </summary>
public class ThreeStateSwitch : VisualElement
{
    public enum State
    {
        FlatView,
        StandardView,
        FOV
    }

    private readonly Action<State> _onStateSwitched;

    /// <summary>
    /// The labels are only stored; nothing in this class draws them.
    /// </summary>
    public string LeftLabel { get; private set; }
    public string RightLabel { get; private set; }
    public State CurrentState { get; private set; }

    public ThreeStateSwitch(string leftLabel, string rightLabel, Action<State> onStateSwitched)
    {
        LeftLabel = leftLabel;
        RightLabel = rightLabel;
        _onStateSwitched = onStateSwitched;
        CurrentState = State.StandardView;
    }

    /// <summary>
    /// The state is stored even when it equals the current one. With notify set, the callback fires
    /// whether or not the state changed, and a null callback is skipped.
    /// </summary>
    public void SetState(State state, bool notify)
    {
        CurrentState = state;
        if (notify)
        {
            _onStateSwitched?.Invoke(state);
        }
    }
}
