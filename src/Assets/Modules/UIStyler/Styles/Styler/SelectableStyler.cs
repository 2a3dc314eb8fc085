/*
 * Replaces the attached Selectable's transition color block with a named style, applied on Awake
 * and on every Inspector change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable)), DisallowMultipleComponent]
public class SelectableStyler : MonoBehaviour
{
    [SerializeField] private ColorBlockStyleProvider _colorBlockStyleProvider;  
    private Selectable _selectable;

    private void Awake()
    {
        ApplyStyle();
    }

    private void ApplyStyle()
    {
        // The Selectable is fetched once and then cached. Both Awake and OnValidate go through
        // this method, so either one may run first.
        if (_selectable == null)
        {
            _selectable = GetComponent<Selectable>();
        }

        if (_colorBlockStyleProvider != null && _colorBlockStyleProvider.Get(out ColorBlock colorBlock))
        {
            _selectable.colors = colorBlock;
        }
        else if (Application.isPlaying)
        {
            Debug.LogWarning("Cannot find style to apply for selectable " + name, this);
        }
    }

    private void OnValidate()
    {
        ApplyStyle();
    }
}
