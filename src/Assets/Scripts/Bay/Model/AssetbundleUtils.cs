using UnityEngine;

public static class AssetbundleUtils
{
    /// <summary>
    /// The first prefab (GameObject) asset of an asset bundle, or null.
    /// </summary>
    public static GameObject GetPrefabAsset(AssetBundle assetBundle)
    {
        if (assetBundle == null)
        {
            return null;
        }

        // First means first in GetAllAssetNames order.
        foreach (string assetName in assetBundle.GetAllAssetNames())
        {
            if (assetName.EndsWith(".prefab"))
            {
                GameObject prefab = assetBundle.LoadAsset<GameObject>(assetName);
                // A prefab name that loads no GameObject is skipped and the search goes on.
                if (prefab != null)
                {
                    return prefab;
                }
            }
        }

        return null;
    }
}
