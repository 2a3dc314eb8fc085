/*
 * SceneEdition, ObjectEdition and ModeledPos UI modes; SceneEditionUIMode is the zero default.
 */
namespace LORREDOR.UI.Interface
{
    public enum InterfaceMode
    {
        SceneEditionUIMode,
        ObjectEditionUIMode,
        ModeledPosUIMode
    }
}
