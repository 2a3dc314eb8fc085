/*
 * Groups display variants into three shape lists (laid, hanging, mannequin) and tracks one of them
 * as the current variant, which is shown while the previous one is hidden. Both constructors fill
 * the lists, pick a default per shape and check that at least one shape has variants. When exactly
 * one variant exists in total, they show it and use its transform as Root. The copy constructor
 * builds hidden copies of a source's variants and, when there is more than one, parents them under
 * a new root object. Set, SetDefault, SetPrevious and SetNext all go through the private Set,
 * which swaps the visible variant and carries its pickable selection across.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class VisualRepresentation : IVisualRepresentation
{
    /// <summary>
    /// Each call wraps the live backing list in a new read-only view, so later changes to the list
    /// show through it.
    /// </summary>
    public IReadOnlyList<IVariant> Laid
    {
        get
        {
            return _laid.AsReadOnly();
        }
    }

    public IReadOnlyList<IVariant> Hanging
    {
        get
        {
            return _hanging.AsReadOnly();
        }
    }

    public IReadOnlyList<IVariant> Mannequin
    {
        get
        {
            return _mannequin.AsReadOnly();
        }
    }

    public Transform Root { get; private set; }

    /// <summary>
    /// Counts variants across all shapes: one laid plus one hanging variant gives 2 and so true.
    /// </summary>
    public bool HasMultipleVariants
    {
        get
        {
            return VariantCount > 1;
        }
    }

    public ShapeType CurrentShape { get; private set; }

    public IVariant CurrentVariant { get; private set; }

    public IVariant DefaultLaid { get; set; }

    public IVariant DefaultHanging { get; set; }

    public IVariant DefaultMannequin { get; set; }

    public int ShapeCount
    {
        get
        {
            // Computed on first read and then cached in _shapeCount; nothing resets the cache. The
            // first read happens inside the constructor, so the value reflects the lists as they
            // were then.
            if (_shapeCount.HasValue) {
                return _shapeCount.Value;
            }

            // Counts non-empty shapes, from 0 to 3: two laid variants and one mannequin variant
            // give 1 + 0 + 1 = 2.
            _shapeCount = ((_laid.Count > 0) ? 1 : 0) + ((_hanging.Count > 0) ? 1 : 0) + ((_mannequin.Count > 0) ? 1 : 0);
            return _shapeCount.Value;
        }
    }

    public int VariantCount
    {
        get
        {
            if (_variantCount.HasValue) {
                return _variantCount.Value;
            }

            // Total over all shapes, cached the same way as ShapeCount on its first read in the
            // constructor.
            _variantCount = _laid.Count + _hanging.Count + _mannequin.Count;
            return _variantCount.Value;
        }
    }

    /// <summary>
    /// Set only by the constructors. For lists it follows the first laid variant, so it is false
    /// when there are no laid variants.
    /// </summary>
    public bool ContainsOnlyAnimatedVariants { get; }

    private int? _shapeCount;

    private int? _variantCount;

    /// <summary>
    /// These start empty. The list constructor replaces them with the caller's own list objects
    /// (the reference is stored), while the copy constructor appends into them.
    /// </summary>
    private readonly List<IVariant> _laid = new List<IVariant>();

    private readonly List<IVariant> _hanging = new List<IVariant>();

    private readonly List<IVariant> _mannequin = new List<IVariant>();

    /// <summary>
    /// Laid variants must be either all IAnimatedVariant or none; hanging and mannequin reject
    /// animated ones outright. A null or empty list leaves that shape empty.
    /// </summary>
    public VisualRepresentation(List<IVariant> laid, List<IVariant> hanging = null, List<IVariant> mannequin = null)
    {
        if (laid != null && laid.Count > 0) {
            ContainsOnlyAnimatedVariants = laid[0] is IAnimatedVariant;
            foreach (IVariant variant in laid) {
                if ((variant is IAnimatedVariant) != ContainsOnlyAnimatedVariants) {
                    throw new Exception("Can't create a visual representation from both Variant and AnimatedVariant");
                }

                // When several variants are flagged IsDefault the last one wins, since each
                // overwrites the previous; with none flagged, the first becomes the default.
                if (variant.IsDefault) {
                    DefaultLaid = variant;
                }
            }

            _laid = laid;

            if (DefaultLaid == null) {
                DefaultLaid = _laid[0];
            }
        }

        if (hanging != null && hanging.Count > 0) {
            foreach (IVariant variant in hanging) {
                if (variant is IAnimatedVariant) {
                    throw new Exception("Can't create a visual representation containing a AnimatedVariant for the shape Hanging");
                }

                if (variant.IsDefault) {
                    DefaultHanging = variant;
                }
            }

            _hanging = hanging;

            if (DefaultHanging == null) {
                DefaultHanging = _hanging[0];
            }
        }

        if (mannequin != null && mannequin.Count > 0) {
            foreach (IVariant variant in mannequin) {
                if (variant is IAnimatedVariant) {
                    throw new Exception("Can't create a visual representation containing a AnimatedVariant for the shape Mannequin");
                }

                if (variant.IsDefault) {
                    DefaultMannequin = variant;
                }
            }

            _mannequin = mannequin;

            if (DefaultMannequin == null) {
                DefaultMannequin = _mannequin[0];
            }
        }

        // Throws when all three inputs were null or empty.
        if (ShapeCount == 0) {
            throw new ArgumentException("No valid variant : can't create a visual representation");
        }

        // With more than one variant in total the constructor stops here: Root stays unassigned
        // and no current variant is set until a caller uses Set or SetDefault.
        if (HasMultipleVariants) {
            return;
        }

        // Exactly one variant exists; it is shown and its own transform serves as Root. Laid is
        // checked first, then hanging, then mannequin.
        if (_laid.Count > 0) {
            Root = _laid[0].Transform;
            Set(ShapeType.LAID, _laid[0]);
        } else if (_hanging.Count > 0) {
            Root = _hanging[0].Transform;
            Set(ShapeType.HANGING, _hanging[0]);
        } else {
            Root = _mannequin[0].Transform;
            Set(ShapeType.MANNEQUIN, _mannequin[0]);
        }
    }

    /// <summary>
    /// Builds new copies rather than sharing the source's variants; copies that fail to construct
    /// are logged and skipped.
    /// </summary>
    public VisualRepresentation(IVisualRepresentation source)
    {
        if (source == null) {
            throw new ArgumentNullException(nameof(source));
        }

        ContainsOnlyAnimatedVariants = source.ContainsOnlyAnimatedVariants;

        // An animated source contributes only its laid list; its hanging and mannequin variants
        // are not copied.
        if (ContainsOnlyAnimatedVariants) {
            if (source.Laid != null && source.Laid.Count > 0) {
                CreateAnimatedVariantCopies(source.Laid);

                if (DefaultLaid == null) {
                    DefaultLaid = _laid[0];
                }
            }
        } else {

            if (source.Laid != null && source.Laid.Count > 0) {
                CreateCopies(ShapeType.LAID, source.Laid);

                if (DefaultLaid == null) {
                    DefaultLaid = _laid[0];
                }
            }

            if (source.Hanging != null && source.Hanging.Count > 0) {
                CreateCopies(ShapeType.HANGING, source.Hanging);

                if (DefaultHanging == null) {
                    DefaultHanging = _hanging[0];
                }
            }

            if (source.Mannequin != null && source.Mannequin.Count > 0) {
                CreateCopies(ShapeType.MANNEQUIN, source.Mannequin);

                if (DefaultMannequin == null) {
                    DefaultMannequin = _mannequin[0];
                }
            }
        }

        if (ShapeCount == 0) {
            throw new ArgumentException("No valid variant : can't create a visual representation");
        }

        if (HasMultipleVariants) {
            // Unlike the list constructor, several copies get a new empty GameObject named Root as
            // their common parent, and no current variant is chosen here.
            Root = new GameObject("Root").transform;
            ParentToRoot();

            return;
        }

        if (_laid.Count > 0) {
            Root = _laid[0].Transform;
            Set(ShapeType.LAID, _laid[0]);
        } else if (_hanging.Count > 0) {
            Root = _hanging[0].Transform;
            Set(ShapeType.HANGING, _hanging[0]);
        } else {
            Root = _mannequin[0].Transform;
            Set(ShapeType.MANNEQUIN, _mannequin[0]);
        }
    }

    public bool Set(ShapeType shape, string variantId)
    {
        if (string.IsNullOrEmpty(variantId)) {
            Logger.LogError("Can't set the current variant : id is null or empty  ");
            return false;
        }

        // Asking for the variant that is already current returns true without hiding, showing or
        // touching selection.
        if (CurrentShape == shape && CurrentVariant?.Id == variantId) {
            return true;
        }

        // An id that is not found in that shape makes Get return null, so the private Set returns
        // false and nothing changes.
        return Set(shape, Get(shape, variantId));
    }

    public bool SetDefault(ShapeType shape)
    {
        // Any shape other than LAID or HANGING falls through to the mannequin default.
        switch (shape) {
            case ShapeType.LAID:
                return Set(shape, DefaultLaid);
            case ShapeType.HANGING:
                return Set(shape, DefaultHanging);
            default:
                return Set(shape, DefaultMannequin);
        }
    }

    public void SetPrevious()
    {
        var index = GetCurrentVariantIndex();

        IVariant variant;

        // index is -1 when the current variant is not in the current shape's list, for example
        // before any Set. That case and index 0 both wrap to the last variant. With three
        // variants, 0 goes to 2 and 2 goes to 1.
        if (index <= 0) {
            variant = GetAll(CurrentShape).Last();
        } else {
            variant = GetAll(CurrentShape)[index - 1];
        }

        Set(CurrentShape, variant);
    }

    public void SetNext()
    {
        // Wraps forward with modulo: with three variants, index 2 becomes (2 + 1) % 3 = 0, and an
        // index of -1 becomes 0, the first variant.
        IVariant variant = GetAll(CurrentShape)[(GetCurrentVariantIndex() + 1) % GetAll(CurrentShape).Count];

        Set(CurrentShape, variant);
    }

    public void Destroy(bool immediate = false)
    {
        // Walks every ShapeType value so that each stored variant of every shape gets
        // Destroy(immediate).
        foreach (ShapeType shape in Enum.GetValues(typeof(ShapeType))) {
            foreach (IVariant variant in GetAll(shape)) {
                variant.Destroy(immediate);
            }
        }
    }

    public int VariantCountForShape(ShapeType shape)
    {
        switch (shape) {
            case ShapeType.LAID:
                return _laid.Count;
            case ShapeType.HANGING:
                return _hanging.Count;
            default:
                return _mannequin.Count;
        }
    }

    public int VariantCountForCurrentShape()
    {
        return VariantCountForShape(CurrentShape);
    }

    /// <summary>
    /// Used by the copy constructor so that all copies move under the shared Root object.
    /// </summary>
    private void ParentToRoot()
    {
        foreach (IVariant variant in _laid) {
            variant.Transform.parent = Root;
        }

        foreach (IVariant variant in _hanging) {
            variant.Transform.parent = Root;
        }

        foreach (IVariant variant in _mannequin) {
            variant.Transform.parent = Root;
        }
    }

    /// <summary>
    /// Each successful copy is appended to the shape's list and hidden. As in the list constructor,
    /// the last copy flagged IsDefault becomes that shape's default.
    /// </summary>
    private void CreateCopies(ShapeType shape, IReadOnlyList<IVariant> variants)
    {
        foreach (IVariant variant in variants) {
            IVariant copy = null;
            try {
                copy = new Variant(variant);
            } catch (Exception exception) {
                Logger.LogError(exception.ToString());
                continue;
            }

            if (copy.IsDefault) {
                switch (shape) {
                    case ShapeType.LAID:
                        DefaultLaid = copy;
                        break;
                    case ShapeType.HANGING:
                        DefaultHanging = copy;
                        break;
                    case ShapeType.MANNEQUIN:
                        DefaultMannequin = copy;
                        break;
                    default:
                        break;
                }
            }

            GetAll(shape).Add(copy);

            copy.Hide();
        }
    }

    /// <summary>
    /// Makes one Variant copy from the first animated variant that copies successfully, then shares
    /// it across every AnimatedVariant created, pairing it with each source's AnimationClip. Ids
    /// are the running index as a string ("0", "1", ...). Only the copy with index 0 is flagged
    /// default, so it becomes DefaultLaid. A failed copy skips that source without advancing the
    /// index.
    /// </summary>
    private void CreateAnimatedVariantCopies(IReadOnlyList<IVariant> animatedVariants)
    {
        IVariant variant = null;
        int index = 0;

        foreach (IAnimatedVariant animatedVariant in animatedVariants) {
            // Only one copy of the variant
            if (variant == null) {
                try {
                    variant = new Variant(animatedVariant);
                } catch (Exception exception) {
                    Logger.LogWarning(exception.ToString());
                    continue;
                }
            }

            IAnimatedVariant copy = new AnimatedVariant(index.ToString(), variant, animatedVariant.AnimationClip, index == 0);
            copy.Hide();

            if (copy.IsDefault) {
                DefaultLaid = copy;
            }

            _laid.Add(copy);

            index++;
        }
    }

    /// <summary>
    /// Returns the live backing list, so callers such as CreateCopies add to it directly; an
    /// unknown shape gives null.
    /// </summary>
    private List<IVariant> GetAll(ShapeType shape)
    {
        switch (shape) {
            case ShapeType.LAID:
                return _laid;
            case ShapeType.HANGING:
                return _hanging;
            case ShapeType.MANNEQUIN:
                return _mannequin;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the first variant whose Id matches, or null when none matches or the shape is
    /// unknown.
    /// </summary>
    private IVariant Get(ShapeType shape, string variantId)
    {
        switch (shape) {
            case ShapeType.LAID:
                return _laid.FirstOrDefault(variant => variant.Id == variantId);
            case ShapeType.HANGING:
                return _hanging.FirstOrDefault(variant => variant.Id == variantId);
            case ShapeType.MANNEQUIN:
                return _mannequin.FirstOrDefault(variant => variant.Id == variantId);
            default:
                return null;
        }
    }

    private int GetCurrentVariantIndex()
    {
        // Matches by reference and returns -1 when nothing matches, such as while CurrentVariant
        // is null.
        return GetAll(CurrentShape).FindIndex(variant => variant == CurrentVariant);
    }

    private bool Set(ShapeType shape, IVariant variant)
    {
        if (variant == null) {
            return false;
        }

        bool selected = false;
        // The old variant's selection state is read before it is hidden and unselected, so it can
        // be restored on the new variant. Only the first pickable of each variant is read or
        // changed.
        if (CurrentVariant != null) {
            // Suppose there's only one pickable
            selected = CurrentVariant.Pickables[0].Selected;
            CurrentVariant.Hide();
            Unselect(CurrentVariant);
        }

        // Shape and variant are updated together, so GetCurrentVariantIndex searches the list of
        // the shape that was passed in.
        CurrentShape = shape;
        CurrentVariant = variant;
        CurrentVariant.Show();
        if (selected) {
            Select(CurrentVariant);
        }

        return true;
    }

    private void Unselect(IVariant variant)
    {
        // Select and Unselect act on the first pickable only, matching the state read in the
        // private Set.
        variant.Pickables[0].Unselect();
    }

    private void Select(IVariant variant)
    {
        variant.Pickables[0].Select();
    }
}
