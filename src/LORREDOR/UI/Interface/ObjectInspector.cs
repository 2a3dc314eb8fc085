namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// An inspector popup of an object.
    /// </summary>
    public class ObjectInspector
    {
    }
}
