/*
 * Undoable command that soft-deletes a HUDNoteV2 by setting its IsDeleted flag and clears the flag
 * on undo. The note is held through its reference. Only when the command leaves the undo history,
 * so the deletion can no longer be undone, is the note destroyed through HUDNoteV2Manager.
 */
using LORREDOR.Manipulation;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class RemoveNoteV2Command : Command.ICommand
    {
        private static string m_name = "RemoveNoteV2";

        private HUDNoteV2Reference m_noteRef;

        public RemoveNoteV2Command() { }

        public RemoveNoteV2Command(HUDNoteV2 note)
        {
            // Only the reference is kept; Do, Undo and the discard handler each check that it
            // still resolves to a note.
            m_noteRef = note.Reference;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_noteRef == null || m_noteRef.Note == null)
            {
                return false;
            }

            m_noteRef.Note.IsDeleted = true;

            return true;
        }

        public void Undo()
        {
            if (m_noteRef != null && m_noteRef.Note !=null)
            {
                m_noteRef.Note.IsDeleted = false;
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            if (m_noteRef != null && m_noteRef.Note != null)
            {
                // Real destruction happens here, after which no Undo can clear the flag.
                HUDNoteV2Manager.Instance.DestroyNote(m_noteRef.Note);
            }
        }

        public void OnDiscardFromRedoHistory()
        {
            //do nothing
        }
    }
}
