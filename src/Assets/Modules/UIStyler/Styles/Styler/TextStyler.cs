/*
 * Extends the graphic styler so that a Text also takes its font and font size from a named font
 * style, after the base color is applied.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextStyler : GraphicStyler
{
    [SerializeField] private FontStyleProvider _fontStyleProvider;

    protected override void ApplyStyle()
    {
        base.ApplyStyle();

        // The cast uses the Graphic cached by base.ApplyStyle, so that call must run first.
        Text text = (Text)_graphic;

        if (_fontStyleProvider != null && _fontStyleProvider.Get(out FontResource font))
        {
            text.font = font.Font;
            text.fontSize = font.Size;
        }
        else if (Application.isPlaying)
        {
            Debug.LogWarning("Cannot find font style to apply for text " + name, this);
        }
    }

    private void OnValidate()
    {
        ApplyStyle();
    }
}
