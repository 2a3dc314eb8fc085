/*
 * Base entry that pairs a lookup name with a style value.
 */
using UnityEngine;

public class NamedStyleResource<TResource>
{
    [SerializeField] public string Name;
    [SerializeField] public TResource Value;
}
