/*
 * Reads a scene from a DocumentHandler and reports the outcome as a bool.
 */
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader
{
    public interface ISceneReader
    {
        bool Read(DocumentHandler sceneDocument);
    }
}
