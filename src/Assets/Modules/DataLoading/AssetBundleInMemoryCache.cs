using System.Collections.Generic;
using UnityEngine;

public class AssetBundleInMemoryCache
{
    public void RegisterAssetBundle(AssetBundle assetBundle, string checksum)
    {
        // Checked first: a registered checksum keeps its first bundle even when a later load
        // failed, and Add never sees a duplicate key.
        if (m_loadedAssetBundles.ContainsKey(checksum)) //toujours nj de AB dc okok
            return;

        if (assetBundle == null) //si pas déjà chargée et que il y a une erreur
        {
            Logger.LogWarning("Warning : AB can't be loaded and is not already loaded, checksum : " + checksum);
            return;
        }

        m_loadedAssetBundles.Add(checksum, assetBundle); //si il y a une AB correcte, on la met là
    }

    public AssetBundle TryGetAssetBundleByChecksum(string checksum)
    {
        // Dictionary lookups throw on a null key.
        if (checksum == null)
            return null;

        m_loadedAssetBundles.TryGetValue(checksum, out var returnValue);

        if (returnValue != null)
            return returnValue;

        return null;
    }

    public void UnloadAllRegisteredAssetBundles()
    {
        if (m_loadedAssetBundles != null && m_loadedAssetBundles.Count > 0)
        {
            Logger.Log("Unload " + m_loadedAssetBundles.Count + " asset bundles in cache\n");

            foreach (var kvp in m_loadedAssetBundles)
                kvp.Value.Unload(false);

            m_loadedAssetBundles.Clear();
        }
    }

    //contains all currently loaded AB  <checksum, bundle>
    private Dictionary<string, AssetBundle> m_loadedAssetBundles = new Dictionary<string, AssetBundle>();
}
