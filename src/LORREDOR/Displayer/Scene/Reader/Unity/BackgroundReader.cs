/*
 * Deserializes the <background> element at the reader's position and applies its show flag to the
 * UI toggle and to the graphics manager.
 */
using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    public class BackgroundReader : ISceneReaderComponent
    {
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                var background = new XmlSerializer(typeof(DocumentBackground)).Deserialize(sceneDocument.Reader) as DocumentBackground;
                // Nothing is applied without a graphics manager; the UI toggle is skipped when
                // there is no main UI controller.
                if (background != null && GraphicsManager.GetInstance() != null)
                {
                    LORREDOR.UI.Interface.UIMainController.Instance?.TriggerToggle(LORREDOR.UI.Interface.ToggleName.ShowBackground, background.show);
                    GraphicsManager.GetInstance().ShowBackground = background.show;
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and turned into a false result.
                Logger.LogError("Error in BackgroundReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}
