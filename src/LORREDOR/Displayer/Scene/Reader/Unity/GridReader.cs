/*
 * Deserializes the grid section and applies its show flag to the UI toggle and to the graphics
 * manager, in that order. Any exception is logged and returns false.
 */
using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    public class GridReader : ISceneReaderComponent
    {
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                var grid = new XmlSerializer(typeof(DocumentGrid)).Deserialize(sceneDocument.Reader) as DocumentGrid;
                // The grid is applied only when the section deserializes to a grid and a graphics
                // manager exists; otherwise the call still returns true.
                if (grid != null && GraphicsManager.GetInstance() != null)
                {
                    LORREDOR.UI.Interface.UIMainController.Instance?.TriggerToggle(LORREDOR.UI.Interface.ToggleName.ShowGrid, grid.show);
                    GraphicsManager.GetInstance().ShowGrid = grid.show;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in GridReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}
