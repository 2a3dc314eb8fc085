/*
 * Undoable command that marks a HUDRuler as deleted by setting IsDeleted and clears the flag on
 * undo; the ruler is destroyed only when the command leaves the undo history.
 */
using LORREDOR.Manipulation;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class RemoveRulerCommand : Command.ICommand
    {
        public static string m_name = "RemoveRuler";

        private HUDRulerReference m_rulerRef;

        public RemoveRulerCommand() { }

        public RemoveRulerCommand(HUDRuler ruler)
        {
            // The ruler is held through its reference, which Do and Undo check before touching the
            // ruler.
            m_rulerRef = ruler.Reference;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_rulerRef == null || m_rulerRef.Ruler == null)
            {
                return false;
            }
    
            m_rulerRef.Ruler.IsDeleted = true;

            return true;
        }

        public void Undo()
        {
            if (m_rulerRef != null && m_rulerRef.Ruler != null)
            {
                m_rulerRef.Ruler.IsDeleted = false;
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            // Until this point the ruler object persists with IsDeleted set, so Undo can bring it
            // back.
            m_rulerRef.Ruler.Destroy();
        }

        public void OnDiscardFromRedoHistory()
        {
            //do nothing
        }
    }
}
