/*
 * An item shown as a skinned, animated mesh that plays the animation picked by an index in its
 * model; after each animation change it waits for the clip to end, then rebuilds bounds and mesh
 * colliders from the baked pose, including those of attached clothing. Init casts the model.
 * OnLoaded then calls SetupAnims, which caches the renderer, the collider and an unskinned mesh
 * filter, gives the renderer its own mesh copy and starts the bounds refresh. Mannequin variants
 * also get a k-d tree over the mesh vertices for nearest-vertex queries. ProcessVisibility runs a
 * coroutine in which compute-shader processors keep only the visible triangles on the mannequin
 * and its clothes, or restore the full triangle lists when nothing is attached.
 */
using LORREDOR.Displayer.Items.Model;
using LORREDOR.UI.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnimatedItem : Item
{
	/// <summary>
	/// Built by BuildKdTree, which OnLoaded calls only for mannequin variants; clones take the
	/// source's reference in OnPostClone. BuildKdTree must have run before NearestVertexIndexKDTree
	/// is called.
	/// </summary>
	public KdTree KDTree { get; private set; }

    /// <summary>
    /// Set in Init or replaced in CloneModel; its AnimIndex is kept in step with the current
    /// variant id.
    /// </summary>
    protected AnimatedItemModel _animatedItemModel;
    private CustomMeshCollider _meshCollider;
    private SkinnedMeshRenderer _smr;
    /// <summary>
    /// Holds the original unskinned mesh, whose triangles serve as the full reference when the
    /// renderer's own mesh copy has been trimmed by ProcessOcclusion.
    /// </summary>
    private MeshFilter _unskinnedMeshFilter;
    /// <summary>
    /// Set in Awake; when true, occlusion runs in a single frame without yielding.
    /// </summary>
    private bool _isScreenshoterContext;
    private Coroutine _processingCoroutine;
    /// <summary>
    /// Static, so once one item hits NotSupportedException, ProcessVisibility does nothing for
    /// every AnimatedItem from then on.
    /// </summary>
    private static bool _computeShadersSupported = true;

    public void BuildKdTree()
    {
        // Vertex positions come from the shared mesh, not from the animated pose. Indices 0 to
        // vertexCount-1 are paired with them, so Nearest returns an index into that mesh's vertex
        // array.
        SkinnedMeshRenderer skmr = AssetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
        this.KDTree = new KdTree();
        this.KDTree.Build(skmr.sharedMesh.vertices,
                          Enumerable.ToArray(Enumerable.Range(0, skmr.sharedMesh.vertexCount)));
    }

    public int NearestVertexIndexKDTree(Vector3 pos)
    {
        return this.KDTree.Nearest(pos);
    }


    public override bool CanHaveBlisterBehaviour => false;

    public override void OnLoaded(bool success) {
        // Without a representation, base is told that loading failed and the item destroys itself
        // at once.
        if (this.VisualRepresentation == null) {
            Logger.LogError("AnimatedItem : " + this.m_id + " variant is null (external id " + this.Model.LibEntry.CatalogItem.Id + ")" + "\n");
            base.OnLoaded(false);
            this.DestroySelf(true);
            return;
        }
		this.SetupAnims();
        if (VisualRepresentation.CurrentVariant.IsMannequin)
        {
            BuildKdTree();
        }
        base.OnLoaded(success);
    }

    public override void Init(int id, ItemModel itemModel) {
        base.Init(id, itemModel);
        _animatedItemModel = itemModel as AnimatedItemModel;
        // base.Init has already run before a model of the wrong type leads to immediate
        // destruction.
        if (_animatedItemModel == null) {
            DestroySelf(immediate: true);
        }
    }

	public void SetupAnims()
	{
        _meshCollider = AssetTransform.GetComponentInChildren<CustomMeshCollider>();
        _smr = AssetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
        _unskinnedMeshFilter = _smr.gameObject.GetComponent<MeshFilter>();
        // The filter gets the original mesh before the renderer's mesh is swapped for a copy, so
        // it keeps the untouched triangles.
        if (!_unskinnedMeshFilter)
        {
            _unskinnedMeshFilter = _smr.gameObject.AddComponent<MeshFilter>();
            _unskinnedMeshFilter.sharedMesh = _smr.sharedMesh;
        }
        // This per-item copy lets ProcessOcclusion rewrite submesh triangles without altering the
        // shared mesh asset.
        _smr.sharedMesh = UnityEngine.Object.Instantiate(_smr.sharedMesh);
        // The LAID variant is chosen by the animation index as a string, e.g. AnimIndex 2 gives id
        // "2"; the variant setters parse it back with int.Parse.
        VisualRepresentation.Set(ShapeType.LAID, _animatedItemModel.AnimIndex.ToString());
        RefreshVisibility();
        StartCoroutine(UpdateBoundsAfterAnimFinish());
    }

    public override void Awake()
    {
        base.Awake();
        _isScreenshoterContext = ScreenshoterManager.GetInstance() != null;
    }

    public override void SetNextVariant(Action onDone)
    {
        // Base gets a null callback, so onDone fires only once the bounds coroutine has finished.
        // A variant id that is not an integer makes int.Parse throw.
        base.SetNextVariant(null);
        Debug.Log("Set anim index = " + VisualRepresentation.CurrentVariant.Id);
        _animatedItemModel.AnimIndex = int.Parse(VisualRepresentation.CurrentVariant.Id);
        StartCoroutine(UpdateBoundsAfterAnimFinish(onDone));
    }

    public override void SetPreviousVariant(Action onDone)
    {
        base.SetPreviousVariant(null);
        _animatedItemModel.AnimIndex = int.Parse(VisualRepresentation.CurrentVariant.Id);
        
        StartCoroutine(UpdateBoundsAfterAnimFinish(onDone));
    }

    IEnumerator UpdateBoundsAfterAnimFinish(Action onDone=null)
    {
        //To wait for end of animation we read the clip length directly from the animation clip so if we're dealing with a 
        //generator animation, we ignore the behaviour of the generator that could make is play 2 or 3 times
        //so it's usually better to keep the animations at 1 loop only and controle the animation speed and waiting time using custom 
        //scripted animations instead and we keep the waiting strictly limited to the clip's time listed.
        if (!(VisualRepresentation.CurrentVariant as IAnimatedVariant).AnimationClip.isLooping)
        { 
            // Only non-looping clips are waited for; a looping clip is baked in whatever pose it
            // has after the end of the frame.
            yield return new WaitForSeconds((VisualRepresentation.CurrentVariant as IAnimatedVariant).AnimationClip.length);
        }

        yield return new WaitForEndOfFrame();

        if (NodeObjects != null && NodeObjects.Count > 0)
        {
            Pickable pickable = NodeObjects[0] as Pickable;
            if (pickable != null)
            {
                pickable.RefreshBounds();
            }
        }
        RefreshUpAxis();

        // For PET_CARE the collider rebake and UpdateBoundsFull are skipped, but onDone is still
        // invoked.
        if (SessionInfo.Instance.Project != Project.PET_CARE)
        {
            if (_meshCollider)
            {
                Mesh bakedMesh = new Mesh();
                // BakeMesh captures the current skinned pose; the triangles are taken from the
                // unskinned mesh because the renderer's copy may hold only the visible subset.
                _smr.BakeMesh(bakedMesh);
                bakedMesh.triangles = _unskinnedMeshFilter.sharedMesh.triangles;
                _meshCollider.SetMesh(bakedMesh);
                // The snap manager is told to drop its cached data for the collider, whose mesh
                // has just changed.
                if (SnapManager.GetInstance() != null)
                {
                    SnapManager.GetInstance().InvalidateMeshColliderData(_meshCollider);
                }
            }
            if (VisualRepresentation.CurrentVariant.IsMannequin)
            {
                // Each loaded clothing child that has a SkinTransfer is rebaked in the same way
                // from its cloth renderer, and its collider is updated only when a snap manager
                // exists.
                List<Node> children = new List<Node>();
                GetChildren(ref children);
                foreach (Node node in children)
                {
                    MultiShapeItem item = node as MultiShapeItem;
                    if (item != null && item.IsLoaded && item.SkinTransfer != null)
                    {
                        Pickable pickable = item.VisualRepresentation.CurrentVariant.Pickables[0];
                        if (pickable != null)
                        {
                            pickable.RefreshBounds();
                            Mesh bakedMesh = new Mesh();
                            item.SkinTransfer.SkinnedClothRenderer.BakeMesh(bakedMesh);
                            bakedMesh.triangles = pickable.GetComponent<MeshFilter>().sharedMesh.triangles;
                            CustomMeshCollider meshCol = pickable.GetComponent<CustomMeshCollider>();
                            if (SnapManager.GetInstance() != null && meshCol)
                            {
                                meshCol.SetMesh(bakedMesh);
                                SnapManager.GetInstance().InvalidateMeshColliderData(meshCol);
                            }
                        }
                    }
                }
            }

            UpdateBoundsFull();
        }
        onDone?.Invoke();
    }

    /// <summary>
    /// In both branches Model and _animatedItemModel refer to the same new instance.
    /// </summary>
    public override void CloneModel(ItemModel referenceModel)
    {
        if (referenceModel is AnimatedItemModel)
        {
            _animatedItemModel = new AnimatedItemModel(referenceModel as AnimatedItemModel);
        }
        else
        {
            Debug.LogWarning("Cloning model whose type is not AnimatedItemModel\n");
            _animatedItemModel = new AnimatedItemModel(referenceModel);
        }
        Model = _animatedItemModel;
    }

    public override void OnPostClone(Node referenceNode)
    {
        base.OnPostClone(referenceNode);
        SetupAnims();
        // The tree is shared by reference, not rebuilt; referenceNode is expected to be an
        // AnimatedItem.
        KDTree = (referenceNode as AnimatedItem).KDTree;
    }

    private void OnDestroy()
    {
        if (VisualRepresentation != null)
        {
            VisualRepresentation.Destroy();
        }
    }

    private void OnApplicationQuit()
    {
        // On quit, the source representation held by the library entry, if any, is also destroyed.
        _animatedItemModel.LibEntry.VisualRepresentationSource?.Destroy();
    }

    /// <summary>
    /// Processors of the current occlusion pass; a restart disposes them.
    /// </summary>
    private List<TriangleVisibilityProcessor> _processors = new List<TriangleVisibilityProcessor>();
    public void ProcessVisibility(SkinnedMeshRenderer toInclude)
    {
        if (!_computeShadersSupported)
        {
            return;
        }
        // A pass already running is stopped and its processors disposed, so only one pass writes
        // to the meshes at a time.
        if (_processingCoroutine != null)
        {
            StopCoroutine(_processingCoroutine);
            foreach (var processor in _processors)
            {
                processor.Dispose();
            }
            _processors.Clear();
        }
        _processingCoroutine = StartCoroutine(ProcessOcclusion(toInclude, _isScreenshoterContext));
    }

    /*
     * allInOneFrame should be true whenever this method is called not in a coroutine, 
     * else it should always be false.
     */
    private IEnumerator ProcessOcclusion(SkinnedMeshRenderer toInclude, bool allInOneFrame = false)
    {
        Dictionary<SkinnedMeshRenderer, MeshFilter> clothesRenderers = GetClothesRenderers();
        // toInclude covers a renderer that is not yet among the children; its MeshFilter serves as
        // its reference mesh.
        if (toInclude != null && !clothesRenderers.ContainsKey(toInclude))
        {
            clothesRenderers.Add(toInclude, toInclude.GetComponent<MeshFilter>());
        }

        //Simple case, where no clothes nor accessories are attached to the mannequin
        if (clothesRenderers.Count == 0)
        {
            // With nothing attached, every submesh of the renderer copy is restored from the
            // unskinned original, undoing earlier trimming.
            _smr.sharedMesh.subMeshCount = _unskinnedMeshFilter.sharedMesh.subMeshCount;
            for (int i = 0; i < _unskinnedMeshFilter.sharedMesh.subMeshCount; i++)
            {
                _smr.sharedMesh.SetTriangles(_unskinnedMeshFilter.sharedMesh.GetTriangles(i), i);
            }
        }
        //Clothes and/or accessories case
        else
        {
            // The mannequin is added after the clothes, so it also gets a processor with every
            // clothing filter as an occluder.
            clothesRenderers.Add(_smr, _unskinnedMeshFilter);
            //If ProcessOcclusion has been called by a coroutine from LoadClothes we wait for the game
            //objects to be fully initialized and loaded i.e. skinned and meshfiltered
            if (!SceneManager.GetInstance().IsLoadingAnyScene)
            {
                foreach (var kvp in clothesRenderers)
                {
                    kvp.Key.sharedMesh.subMeshCount = kvp.Value.sharedMesh.subMeshCount;
                    for (int i = 0; i < kvp.Value.sharedMesh.subMeshCount; i++)
                    {
                        kvp.Key.sharedMesh.SetTriangles(kvp.Value.sharedMesh.GetTriangles(i), i);
                    }
                }
                if (!allInOneFrame)
                {
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                }
            }

            _processors.Clear();
            ComputeShader computeShader =  GraphicsManager.GetInstance().OcclusionComputeShader;
            for (int i = 0; i < clothesRenderers.Count; i++)
            {
                KeyValuePair<SkinnedMeshRenderer, MeshFilter> kvp = clothesRenderers.ElementAt(i);
                TriangleVisibilityProcessor processor;
                try
                {
                    // Each processor targets one filter and uses all the other filters as
                    // occluders. A failure here ends the pass, and processors created earlier in
                    // it stay in the list.
                    processor = new TriangleVisibilityProcessor(kvp.Value, 
                                                            clothesRenderers.Values.Except(new List<MeshFilter>{ kvp.Value }).ToArray(),
                                                            computeShader,
                                                            1024);
                }
                catch (NotSupportedException e)
                {
                    // The static flag stops all later passes, and a notification is shown; other
                    // exceptions only log and end this pass.
                    _computeShadersSupported = false;
                    Logger.LogError(e.Message + "\n" + e.StackTrace);
                    NotificationFactory.NotificationController.DisplayNotification(
                        new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.unsupportedFeature", 6f),
                        NotificationSkin.Basic, true, -1);
                    yield break;
                }
                catch (Exception e)
                {
                    Logger.LogError(e.Message + "\n" + e.StackTrace);
                    yield break;
                }
                _processors.Add(processor);
                // Rendering is split in two: NbCameras / 2 cameras first (e.g. 6 of 12), then a
                // call with -1, with a frame between them unless allInOneFrame.
                processor.RenderCameras(processor.NbCameras / 2);
                if (!allInOneFrame)
                {
                    yield return new WaitForEndOfFrame();
                }
                processor.RenderCameras(-1);
                if (!allInOneFrame)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            if (!allInOneFrame)
            {
                // Three frames are waited per processor before results are read, e.g. 3 processors
                // give 9 frames.
                for (int i = 0; i < _processors.Count; i++)
                {
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                }
            }

            for (int i = 0; i < _processors.Count; i++)
            {
                // Processor i matches key i because processors were added in the dictionary's
                // enumeration order. A renderer destroyed in the meantime has its processor
                // disposed and is skipped.
                if (clothesRenderers.Keys.ElementAt(i) == null)
                {
                    _processors[i].Dispose();
                    continue;
                }
                var list = _processors[i].ComputeVisibleTriangles();
                // Each returned triangle list becomes one submesh, replacing the old submesh
                // count.
                clothesRenderers.Keys.ElementAt(i).sharedMesh.subMeshCount = list.Count;

                for (int j = 0; j < list.Count; j++)
                {
                    clothesRenderers.Keys.ElementAt(i).sharedMesh.SetTriangles(list[j], j);
                }
            }
            _processors.Clear();
        }
    }

    /// <summary>
    /// Only direct MultiShapeItem children are scanned, taking the first SkinnedMeshRenderer under
    /// each and the MeshFilter on it, which may be null.
    /// </summary>
    private Dictionary<SkinnedMeshRenderer, MeshFilter> GetClothesRenderers()
    {
        Dictionary<SkinnedMeshRenderer, MeshFilter> res = new Dictionary<SkinnedMeshRenderer, MeshFilter>();
        foreach (Node child in this.Children)
        {
            MultiShapeItem item = child as MultiShapeItem;
            if (item != null)
            {
                SkinnedMeshRenderer childSkmr = item.GetComponentInChildren<SkinnedMeshRenderer>();
                if (childSkmr != null)
                {
                    MeshFilter childMeshFilter = childSkmr.GetComponent<MeshFilter>();
                    res.Add(childSkmr, childMeshFilter);
                }
            }
        }
        return res;
    }
}
