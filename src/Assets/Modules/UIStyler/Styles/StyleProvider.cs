/*
 * Serialized pairing of a styles-list asset with a resource name. Get looks that name up in the
 * list and copies the matching value out, returning whether a match was found.
 */
using UnityEngine;

public class StyleProvider<TResource, TStylesList, TNamedStyleResource>
    where TStylesList : StylesList<TResource, TNamedStyleResource>
    where TNamedStyleResource : NamedStyleResource<TResource>
{
    [SerializeField] private TStylesList _stylesListObject = null;
    [SerializeField] private string _resourceName;

    public bool Get(out TResource resource)
    {
        resource = default;

        NamedStyleResource<TResource> namedResource = _stylesListObject?.Get(_resourceName);

        if(namedResource != null)
        {
            resource = namedResource.Value;
            return true;
        }

        return false;
    }
}
