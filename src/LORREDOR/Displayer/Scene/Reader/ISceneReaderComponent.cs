/*
 * Same Read(DocumentHandler) shape as ISceneReader, for one component of the reading.
 */
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader
{
    public interface ISceneReaderComponent
    {
        bool Read(DocumentHandler sceneDocument);
    }
}
