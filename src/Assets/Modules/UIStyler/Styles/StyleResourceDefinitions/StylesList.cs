/*
 * Asset that holds named style entries, which are looked up by exact name. After each
 * deserialization, duplicate names get a suffix so that every name stays distinct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StylesList<TResource, TNamedStyleResource> : ScriptableObject, ISerializationCallbackReceiver
    where TNamedStyleResource : NamedStyleResource<TResource>
{
    [SerializeField] private List<TNamedStyleResource> _list = null;

    public TNamedStyleResource Get(string resourceName)
    {
        return _list.FirstOrDefault(r => r.Name == resourceName);
    }

    public void OnBeforeSerialize()
    {
        
    }

    public void OnAfterDeserialize()
    {
        List<string> usedNames = new List<string>();

        foreach (TNamedStyleResource r in _list)
        {
            // The suffix repeats until the name is unused, so the names A, A, A become A, A_1,
            // A_1_1.
            while (usedNames.Contains(r.Name))
            {
                r.Name += "_1";
            }

            usedNames.Add(r.Name);
        }
    }
}
