// Stand-in for UnityEngine.UI.Text (Unity UI): keeps its text and font settings, nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public string text { get; set; }
    }
}
