/*
 * Keeps one floor item as a static singleton whose Show property toggles visibility and which
 * never gets blister behaviour.
 */
using LORREDOR.Utils;

public class FloorItem : Item
{
    private static FloorItem m_instance;
    public static FloorItem Instance { get { return m_instance; } }

    public bool Show { get { return IsVisible; } set { IsVisible = value; if (!IsVisible) IgnoreRayCastInternal(false); } }
    public override bool CanHaveBlisterBehaviour { get { return false; } }

    public override void Awake()
    {
        base.Awake();
        // A second instance logs an error and stays unregistered and unmarked as loaded.
        if (m_instance != null)
        {
            Logger.LogError("FloorItem must be a singleton\n", null);
            return;
        }
        m_instance = this;
        m_isLoaded = true;
    }
}
