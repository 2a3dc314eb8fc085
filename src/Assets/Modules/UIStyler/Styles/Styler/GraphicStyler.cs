/*
 * Colors the attached Graphic from a style list, both when the component awakes and whenever its
 * Inspector values change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic)), DisallowMultipleComponent]
public class GraphicStyler : MonoBehaviour
{
    [SerializeField] private ColorStyleProvider _colorStyleProvider; 
    protected Graphic _graphic;

    private void Awake()
    {
        ApplyStyle();
    }

    protected virtual void ApplyStyle()
    {
        if(_graphic == null)
        {
            _graphic = GetComponent<Graphic>();
        }

        // A missing provider or an unknown name leaves the color unchanged. The warning is logged
        // only in play mode, not during editor validation.
        if (_colorStyleProvider != null && _colorStyleProvider.Get(out Color color))
        {
            _graphic.color = color;
        }
        else if (Application.isPlaying)
        {
            Debug.LogWarning("Cannot find style to apply for graphic " + name, this);
        }
    }

    private void OnValidate()
    {
        ApplyStyle();
    }
}
