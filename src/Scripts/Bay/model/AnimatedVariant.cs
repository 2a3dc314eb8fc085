/*
 * Wraps an IVariant so its Animator plays one AnimationClip through a PlayableGraph, delegating
 * name, transform, size, mannequin flag and pickables to the wrapped variant. The graph is built
 * and started in the constructor, played again on Show and stopped on Hide alongside the wrapped
 * variant's own Show and Hide; Destroy releases both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

public class AnimatedVariant : IAnimatedVariant, IVariant
{
    private readonly IVariant _variant;
    private PlayableGraph _playableGraph;

    public string Id { get; }

    public string Name => _variant.Name;

    public Transform Transform => _variant.Transform;

    public Vector3 Size => _variant.Size;

    public bool IsMannequin => _variant.IsMannequin;

    public List<Pickable> Pickables => _variant.Pickables;

    public bool IsDefault { get; }

    public void Show()
    {
        this._variant.Show();
        this._playableGraph.Play();
    }

    public void Hide()
    {
        this._variant.Hide();
        this._playableGraph.Stop();
    }

    public AnimationClip AnimationClip { get; private set; }

    public AnimatedVariant(string id, IVariant variant, AnimationClip animationClip, bool isDefault)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(id);
        }

        this.Id = id;
        this.IsDefault = isDefault;
        this._variant = variant ?? throw new ArgumentNullException("variant");

        Setup(animationClip);
    }

    private void Setup(AnimationClip clip)
    {
        if (clip == null) throw new NullReferenceException("clip");

        Animator animator = this.Transform.GetComponentInChildren<Animator>();
        if (animator == null) throw new Exception("No Animator component found : can't create an AnimatedVariant");

        // AlwaysAnimate keeps the clip evaluated even when the object is not visible; for
        // mannequins root motion is also turned off so the clip does not move the transform.
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        if (this.IsMannequin) animator.applyRootMotion = false;

        this.AnimationClip = clip;
        this._playableGraph = PlayableGraph.Create();
        // GameTime mode makes the graph advance with scaled game time.
        this._playableGraph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
        var playableClip = AnimationClipPlayable.Create(_playableGraph, this.AnimationClip);
        AnimationPlayableOutput.Create(_playableGraph, "AnimationOutput", animator).SetSourcePlayable(playableClip);
        this._playableGraph.Play();
    }

    public void Destroy(bool immediate = false)
    {
        this._variant.Destroy(immediate);
        // Skips a graph that is no longer valid, as on a second Destroy call.
        if (this._playableGraph.IsValid())
        {
            this._playableGraph.Destroy();
        }
    }
}
