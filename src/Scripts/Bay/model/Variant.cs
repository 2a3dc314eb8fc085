/*
 * Represents one variant as a transform plus its Pickable components: Show and Hide set IsActive
 * on every collected pickable, and Destroy removes the transform's GameObject. One constructor
 * wraps an existing transform; the other clones another IVariant's GameObject with
 * Object.Instantiate.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Variant : IVariant
{
    public string Id { get; }

    public string Name { get; }

    public Transform Transform { get; private set; }

    public Vector3 Size { get; private set; }

    public bool IsMannequin { get; set; }

    public List<Pickable> Pickables { get; }

    public bool IsDefault { get; }

    public Variant(string id, string name, Transform transform, Vector3 size, bool isMannequin = false, bool isDefault = true)
    {
        // Pickables are gathered once, here; the constructor throws when none exist, so the list
        // is never empty for variants built this way.
        var pickables = transform.GetComponentsInChildren<Pickable>().ToList();
        if (pickables is null || pickables.Count == 0)
        {
            throw new System.Exception("No pickables found on variant " + id);
        }

        Id = id;
        Name = name;
        Transform = transform;
        Size = size;
        IsMannequin = isMannequin;
        IsDefault = isDefault;

        Pickables = pickables;
    }

    public Variant(IVariant variant)
    {
        if (variant == null) throw new System.NullReferenceException("variant");
        Id = variant.Id;
        Name = variant.Name;
        Transform = UnityEngine.Object.Instantiate(variant.Transform.gameObject).transform;
        Size = variant.Size;
        IsMannequin = variant.IsMannequin;
        // Unlike the other constructor, an empty list is accepted here, and the pickables come
        // from the clone, not from the source variant.
        Pickables = Transform.GetComponentsInChildren<Pickable>().ToList();
        IsDefault = variant.IsDefault;
    }

    public void Show()
    {
        foreach (var pickable in Pickables)
        {
            pickable.IsActive = true;
        }
    }

    public void Hide()
    {
        foreach (var pickable in Pickables)
        {
            pickable.IsActive = false;
        }
    }

    public virtual void Destroy(bool immediate = false)
    {
        if (Transform != null)
        {
            // DestroyImmediate removes the object at once; Destroy defers removal until the end of
            // the current frame.
            if (immediate)
            {
                Object.DestroyImmediate(this.Transform.gameObject);
            }
            else
            {
                Object.Destroy(this.Transform.gameObject);
            }
        }
    }
}
