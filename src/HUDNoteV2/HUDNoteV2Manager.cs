/*
 * Keeps every HUD note in two collections: an id pool for lookup by id and a list for iteration.
 * The CreateNote overloads fill both, and DestroyNote empties both. LateUpdate spreads occlusion
 * tests over frames, casting a ray from the camera towards a few notes per frame and marking each
 * note occluded or visible from what the ray hits. When a pass reaches the end of the list, checks
 * stop until the camera has moved and then stayed nearly still for over a second, which starts a
 * new pass. Awake creates both collections and Start caches the camera, so the other members
 * depend on those having run.
 */
using JetBrains.Annotations;
using Zenject;
using UnityEngine;
using LORREDOR.Displayer.Note;
using System.Collections.Generic;
using LORREDOR.UI;
using LORREDOR.Utils;

public class HUDNoteV2Manager : MonoBehaviour
{
    public GameObject m_notePrefab;
    public LayerMask m_rayCastLayers;

    private bool m_showNotes = true;
    /// <summary>
    /// Caps how many notes each visibility check examines per frame; with 1, a list of 20 notes
    /// needs 20 frames for a full pass.
    /// </summary>
    private int m_maxUpdatedNotesAtOnceCount = 1;

    private IdPool<HUDNoteV2> m_notes;
    private List<HUDNoteV2> m_notesList;

    private Transform m_cameraTransform;
    private CollisionManager m_collisionManager;
    private CustomRaycastHit m_hitInfo;

    /// <summary>
    /// Cursor of the staggered visibility pass; when it reaches the list count the pass is finished
    /// and LateUpdate watches the camera instead.
    /// </summary>
    private int m_nextNoteToCheckVisibilityIndex = 0;
    private Vector3 m_lastCameraPosition;
    private bool m_isCameraMoving;
    private float m_cameraStopMovingStartTime;

    private static HUDNoteV2Manager m_instance;
    public static HUDNoteV2Manager Instance { get { return m_instance; } }

    private HUDNoteV2.Factory _noteFactory;
    
    [Inject, UsedImplicitly]
    private void Init(HUDNoteV2.Factory noteFactory)
    {
        _noteFactory = noteFactory;
    }

    public List<HUDNoteV2> GetAllNotes()
    {
        return m_notesList;
    }

    /// <summary>
    /// True only when every note reports ready, so an empty list yields true.
    /// </summary>
    public bool ReadyForShooting {
        get {
            foreach (var note in m_notesList) {
                if (!note.ReadyForShooting)
                    return false;
            }

            return true;
        }
    }

    public bool AllNotesEnabled {
        set
        {
            if (m_notesList != null && m_notesList.Count > 0) {
                for (int i = 0; i < m_notesList.Count; i++) {
                    m_notesList[i].enabled = value;
                }
            }
        }
    }

    /// <summary>
    /// Returns null rather than an empty list when no note belongs to the node, so callers must
    /// check for null.
    /// </summary>
    public List<HUDNoteV2Reference> GetNotesAttachedToNode(Node node)
    {
        List<HUDNoteV2Reference> notes = null;
        for (int i = 0; i < m_notesList.Count; ++i) {
            HUDNoteV2 note = m_notesList[i];
            if (note.Model.ParentNode == node) {
                if (notes == null)
                    notes = new List<HUDNoteV2Reference>();
                notes.Add(note.Reference);
            }
        }

        return notes;
    }

    public HUDNoteV2 GetNote(int id)
    {
        return m_notes.GetObjectById(id);
    }

    public int MaxNoteInternalId {
        get { return m_notes.MaxAllocatedId; }
        set { m_notes.MaxAllocatedId = value; }
    }

    public bool ShowNotes
    {
        get { return m_showNotes; }
        // Hiding notes also stops their position refresh, and CheckNotesTargetVisibility does
        // nothing while this is false.
        set
        {
            m_showNotes = value;

            for (int i = 0; i < m_notesList.Count; ++i) {
                m_notesList[i].DisablePositionRefresh = !m_showNotes;
                m_notesList[i].pIsVisible.Value = m_showNotes;
            }
        }
    }

    void Awake()
    {
        // A second instance removes only its own component, and the first one stays registered.
        if (m_instance != null) {
            Logger.LogError("HUDNoteV2Manager should be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;
        m_notes = new IdPool<HUDNoteV2>();
        m_notesList = new List<HUDNoteV2>();
    }
    
	void Start ()
	{
	    m_cameraTransform = CameraController.Main.transform;
	    m_collisionManager = CollisionManager.GetInstance();
	}

    private void CheckNotesTargetVisibility()
    {
        if (m_showNotes && m_notesList.Count > 0) {
            Ray ray = new Ray();
            Vector3 cameraPosition = m_cameraTransform.position;
            ray.origin = cameraPosition;
            for (int i = 0; i < m_maxUpdatedNotesAtOnceCount; ++i) {
                // The index is in range here because LateUpdate calls this only while the cursor
                // is below the count, and the loop breaks once it reaches the count.
                HUDNoteV2 note = m_notesList[m_nextNoteToCheckVisibilityIndex];
                // Deleted or hidden notes are skipped but still advance the cursor, so they use up
                // one of this frame's checks.
                if (!note.IsDeleted && note.pIsVisible.Value) {
                    Vector3 position = note.WorldPosition;
                    ray.direction = position - cameraPosition;
                    ray.direction.Normalize();
                    // If the ray hits nothing, or hits a collider without a PickableBase,
                    // pIsOccluded keeps its previous value.
                    if (m_collisionManager.RayCast(ray, out m_hitInfo, Mathf.Infinity, m_rayCastLayers)) {
                        PickableBase collidedPickable = (m_hitInfo.collider).GetComponent<PickableBase>();
                        if (collidedPickable != null) {
                            // Squared 0.3 (0.09) is compared with sqrMagnitude to avoid a square
                            // root: a hit 0.2 from the note gives 0.04 and counts as visible,
                            // while a hit 0.4 away gives 0.16 and counts as occluded, as does any
                            // hit on another node.
                            const float distanceThreshold = 0.3f * 0.3f;
                            float distanceToTarget = (position - m_hitInfo.point).sqrMagnitude;
                            bool sufficientlyClose = (collidedPickable.Node == note.Model.ParentNode && distanceToTarget <= distanceThreshold);
                            note.pIsOccluded.Value = !sufficientlyClose;
                        }
                    }
                }
                ++m_nextNoteToCheckVisibilityIndex;
                if (m_nextNoteToCheckVisibilityIndex >= m_notesList.Count) {
                    break;
                }
            }
        }
    }

	void LateUpdate ()
	{
	    if (m_nextNoteToCheckVisibilityIndex < m_notesList.Count) {
	        CheckNotesTargetVisibility();
	    } else {
	        Vector3 cameraPosition = m_cameraTransform.position;
	        float distanceSquared = (m_lastCameraPosition - cameraPosition).sqrMagnitude;
	        // The camera counts as moving once it is more than 1 unit (squared distance above 1)
	        // from the last recorded position.
	        if (!m_isCameraMoving) {
	            if (distanceSquared > 1.0f) {
	                m_lastCameraPosition = cameraPosition;
	                m_isCameraMoving = true;
	            }
	        } else {
	            // While moving, the recorded position follows the camera on every larger step and
	            // the stop timer restarts with it, so a new pass starts only after more than one
	            // second of near stillness (steps under 0.01 units).
	            if (distanceSquared < 0.0001f) {
	                if (Time.time - m_cameraStopMovingStartTime > 1.0f) {
                        m_isCameraMoving = false;
	                    m_nextNoteToCheckVisibilityIndex = 0;
	                }
	            } else {
	                m_cameraStopMovingStartTime = Time.time;
	                m_lastCameraPosition = cameraPosition;
	            }
	        }
	    }
	}

    /// <summary>
    /// Returns one more than the highest numeric label among live notes, or "1" if there are none;
    /// labels "2", "A" and "5" give "6", and gaps are not reused.
    /// </summary>
    private string GetNextAvailableNumber()
    {
        int highestNoteLabelNumber = 1;
        foreach (var note in m_notesList) {
            if (note.IsDeleted) {
                continue;
            }
            int noteNumber;
            if (int.TryParse(note.Model.Label, out noteNumber) && highestNoteLabelNumber <= noteNumber) {
                highestNoteLabelNumber = noteNumber + 1;
            }
        }
        return highestNoteLabelNumber.ToString();
    }

    public HUDNoteV2 CreateNote(Node parentNode, Vector3 worldPosition, bool showEditor)
    {
        HUDNoteV2 note = _noteFactory.Create(m_notePrefab);
        note.SetParent(parentNode, worldPosition);
        NoteModel model = note.Model;
        model.Id = m_notes.AddObject(note);
        // This runs before the note joins m_notesList, so the new note's own label is not counted.
        model.Label = GetNextAvailableNumber();
		model.ParentNode = parentNode;
        model.ShowItemName = true;
        model.Author = GuidelineManager.GetInstance().GetUserName();
        model.LastModificationDate = LORREDOR.Utils.MiscUtils.CurrentTimeToUnixTimestamp();
        note.gameObject.name = "note_" + model.Id;
        m_notesList.Add(note);
        if (showEditor) {
            note.EditNote();
        }
        return note;
    }

    public HUDNoteV2 CreateNote(NoteModel noteModel, Vector3 worldOffsetVector)
    {
        return CreateNote(noteModel, false, worldOffsetVector);
    }

    public HUDNoteV2 CreateNote(NoteModel noteModel, bool generateIdAndLabel, Vector3 worldOffsetVector)
    {
        HUDNoteV2 note = _noteFactory.Create(m_notePrefab);
        // When generateIdAndLabel is false, the model's id and label are kept; if the pool rejects
        // that id, a fresh id is written back into the model.
        if (generateIdAndLabel) {
            noteModel.Id = m_notes.AddObject(note);
            noteModel.Label = GetNextAvailableNumber();
        } else {
            bool added = m_notes.AddObject(noteModel.Id, note);
            if (!added) {
                noteModel.Id = m_notes.AddObject(note);
            }
        }
        // The note is placed at the stored world position shifted by the caller's offset.
        note.SetParent(noteModel.ParentNode, noteModel.WorldPosition + worldOffsetVector);
        // This runs after the id is settled, so the model being copied already holds the final id.
        note.Controller.CopyModel(noteModel);
        note.gameObject.name = "note_" + noteModel.Id;
        m_notesList.Add(note);

        return note;
    }

    public void DestroyNote(HUDNoteV2 note)
    {
        // The note is taken out of both collections before it is destroyed, which keeps lookup and
        // iteration in step.
        m_notes.RemoveObject(note.Model.Id);
        m_notesList.Remove(note);
        note.Destroy();
    }
}
