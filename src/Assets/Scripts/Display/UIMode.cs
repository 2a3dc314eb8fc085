using UnityEngine;

/// <summary>
/// A mode of the user interface: binds its buttons and shortcuts while it is the current mode.
/// </summary>
public abstract class UIMode : MonoBehaviour
{
    protected virtual void Awake()
    {
        // Starts disabled so Update does not run until Enable makes this the current mode.
        enabled = false;
    }

    protected virtual void Update()
    {
    }

    public virtual void Enable()
    {
        enabled = true;
    }

    public virtual void Disable()
    {
        enabled = false;
    }

    public abstract void SetManipMode(ManipMode manipMode);
}
