/// <summary>
/// Handle of a ruler that finds it again by id.
/// </summary>
public class HUDRulerReference
{
    private readonly int m_id;

    public HUDRulerReference(int id)
    {
        m_id = id;
    }

    public HUDRuler Ruler
    {
        // Resolves on each access and gives null once the ruler has left the registry.
        get { return HUDRuler.GetRuler(m_id); }
    }
}
