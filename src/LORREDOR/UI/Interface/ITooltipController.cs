/*
 * Sets UI, intermediate and scene-object tooltip texts write-only; the picked-item tooltip toggle
 * can be read and set.
 */
namespace LORREDOR.UI.Interface
{
    public interface ITooltipController
    {
        string UITooltip { set; }
        string IntermediateTooltip { set; }
        string SceneObjectTooltip { set; }
        bool EnableScenePickedItemInfoTooltip { get; set; }
    }
}
