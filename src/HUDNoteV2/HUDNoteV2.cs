using LORREDOR.Displayer.Note;
using LORREDOR.UI;
using UnityEngine;
using Zenject;

/// <summary>
/// A 3D note: a window attached to a point of a scene node.
/// </summary>
public class HUDNoteV2 : NoteWindow
{
    public class Factory : PlaceholderFactory<GameObject, HUDNoteV2>
    {
    }

    /// <summary>
    /// Applies a saved model to the note.
    /// </summary>
    public class NoteController
    {
        private readonly HUDNoteV2 m_note;

        public NoteController(HUDNoteV2 note)
        {
            m_note = note;
        }

        public void CopyModel(NoteModel model)
        {
            m_note.Model.CopyFrom(model);
            m_note.InvalidatePosition();
        }
    }

    private NoteModel m_model = new NoteModel();
    private HUDNoteV2Reference m_reference;
    private NoteController m_controller;
    private Transform m_anchor;
    private bool m_isDeleted;
    private bool m_isEditing;

    public NoteModel Model
    {
        get { return m_model; }
    }

    public HUDNoteV2Reference Reference
    {
        get { return m_reference ?? (m_reference = new HUDNoteV2Reference(this)); }
    }

    public NoteController Controller
    {
        get { return m_controller ?? (m_controller = new NoteController(this)); }
    }

    public bool IsDeleted
    {
        get { return m_isDeleted; }
        set
        {
            m_isDeleted = value;
            pIsVisible.Value = !value && (HUDNoteV2Manager.Instance == null || HUDNoteV2Manager.Instance.ShowNotes);
            if (value)
            {
                m_isEditing = false;
            }
        }
    }

    public override Vector3 WorldPosition
    {
        get { return m_anchor != null ? m_anchor.position : m_model.WorldPosition; }
    }

    protected override Vector2 ScreenPositionOffset
    {
        get { return m_model.ScreenPositionOffset; }
    }

    public void SetParent(Node parentNode, Vector3 worldPosition)
    {
        if (m_anchor == null)
        {
            m_anchor = new GameObject("noteAnchor").transform;
        }
        m_anchor.SetParent(parentNode != null ? parentNode.Transform : null, true);
        m_anchor.position = worldPosition;
        m_model.ParentNode = parentNode;
        m_model.WorldPosition = worldPosition;
        InvalidatePosition();
    }

    public void EditNote()
    {
        m_isEditing = true;
        m_model.IsMinimized = false;
        m_model.ShowComment = true;
    }

    protected override void LateUpdate()
    {
        if (m_anchor != null)
        {
            m_model.WorldPosition = m_anchor.position;
        }
        base.LateUpdate();
    }

    public void Destroy()
    {
        if (m_anchor != null)
        {
            Destroy(m_anchor.gameObject);
        }
        Destroy(gameObject);
    }
}
