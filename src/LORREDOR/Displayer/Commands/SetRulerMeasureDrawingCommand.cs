/*
 * Undoable command that turns a ruler's measure drawing on with given start and end local offsets,
 * or turns it off. Before changing anything, Do snapshots whether drawing was on and both endpoint
 * offsets. Undo reapplies that snapshot: it sets the saved offsets if drawing was on, and
 * otherwise disables drawing.
 */
using LORREDOR.Manipulation;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class SetRulerMeasureDrawingCommand : Command.ICommand
    {
        private static string m_name = "SetRulerMeasureDrawing";

        private HUDRuler m_ruler;

        /// <summary>
        /// When false, Do disables drawing and ignores the two offsets below.
        /// </summary>
        private bool m_enableMeasureDrawing;
        private Vector3 m_startMeasureDrawingLocalOffset;
        private Vector3 m_endMeasureDrawingLocalOffset;

        /// <summary>
        /// Filled on every Do, so a redo first captures the state that Undo restored.
        /// </summary>
        private bool m_previousEnableMeasureDrawing;
        private Vector3 m_previousStartMeasureDrawingLocalOffset;
        private Vector3 m_previousEndMeasureDrawingLocalOffset;

        public SetRulerMeasureDrawingCommand() { }

        public SetRulerMeasureDrawingCommand(HUDRuler ruler, bool enableMeasureDrawing, Vector3 startMeasureDrawingLocalOffset, Vector3 endMeasureDrawingLocalOffset)
        {
            m_ruler = ruler;
            m_enableMeasureDrawing = enableMeasureDrawing;
            m_startMeasureDrawingLocalOffset = startMeasureDrawingLocalOffset;
            m_endMeasureDrawingLocalOffset = endMeasureDrawingLocalOffset;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            m_previousEnableMeasureDrawing = m_ruler.IsMeasureDrawing;
            // Offsets are saved even when drawing is off, though Undo uses them only when it was
            // on.
            m_previousStartMeasureDrawingLocalOffset = m_ruler.StartPoint.measureDrawingLocalOffset;
            m_previousEndMeasureDrawingLocalOffset = m_ruler.EndPoint.measureDrawingLocalOffset;

            if (m_enableMeasureDrawing)
            {
                m_ruler.SetMeasureDrawingData(m_startMeasureDrawingLocalOffset, m_endMeasureDrawingLocalOffset);
            }
            else
            {
                m_ruler.DisableMeasureDrawing();
            }

            return true;
        }

        public void Undo()
        {
            // The saved flag, not the requested one, decides whether Undo sets offsets or disables
            // drawing.
            if (m_previousEnableMeasureDrawing)
            {
                m_ruler.SetMeasureDrawingData(m_previousStartMeasureDrawingLocalOffset, m_previousEndMeasureDrawingLocalOffset);
            }
            else
            {
                m_ruler.DisableMeasureDrawing();
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            //do nothing
        }

        public void OnDiscardFromRedoHistory()
        {
            //do nothing
        }
    }
}
