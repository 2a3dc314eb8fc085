/*
 * Pulls a prefab root transform, two text assets and every animation clip out of a loaded
 * AssetBundle in one constructor, throwing when the bundle is null or holds no prefab.
 */
using System;
using UnityEngine;

public class Model3DAssetbundleContent
{
    public Transform Root { get; }
    public TextAsset ShaderDictionaryJson { get; }
    public TextAsset AssetVersion { get; }
    public AnimationClip[] AnimationClips { get; }

    public Model3DAssetbundleContent(AssetBundle assetbundle)
    {
        if(assetbundle == null) throw new NullReferenceException("assetbundle");

        Root = AssetbundleUtils.GetPrefabAsset(assetbundle)?.transform;
        if (Root == null) throw new Exception("Assetbundle does not contains any Gameobject");
        // The root's local position is set to zero and its local rotation to identity.
        Root.transform.localPosition = Vector3.zero;
        Root.transform.localRotation = Quaternion.identity;

        ShaderDictionaryJson = assetbundle.LoadAsset("shaderDictionary.txt") as TextAsset;
        AssetVersion = assetbundle.LoadAsset<TextAsset>("assetVersion.txt");
        AnimationClips = assetbundle.LoadAllAssets<AnimationClip>();
    }
}
