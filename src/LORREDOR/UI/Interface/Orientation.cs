/*
 * Label orientation, Billboard or Plane, set through IMeasureLabel's Orientation property.
 */
namespace LORREDOR.UI.Interface
{
    public enum Orientation
    {
        Billboard,
        Plane
    }   
}
