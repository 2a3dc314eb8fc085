/// <summary>
/// Handle of a note that finds it again by id once the note object is gone.
/// </summary>
public class HUDNoteV2Reference
{
    private readonly HUDNoteV2 m_note;
    private int m_id;

    public HUDNoteV2Reference(HUDNoteV2 note)
    {
        m_note = note;
        m_id = note.Model.Id;
    }

    public HUDNoteV2 Note
    {
        get
        {
            if (m_note != null)
            {
                // Keeps the cached id in step with the note's model, so the lookup by id after the
                // note is gone uses the latest one.
                m_id = m_note.Model.Id;
                return m_note;
            }
            return HUDNoteV2Manager.Instance != null ? HUDNoteV2Manager.Instance.GetNote(m_id) : null;
        }
    }
}
