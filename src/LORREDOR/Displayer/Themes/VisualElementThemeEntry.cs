/*
 * Base for theme entries whose resources come from an asset bundle at Url, requested under the key
 * "theme_" + Id. LoadResources hands a loaded bundle to the subclass's OnAssetBundleLoaded, then
 * calls the caller's callback. The callback is also called when Url is empty, when the loading
 * manager is missing and when the bundle fails, so callers must check the entry's own state.
 */
using System;
using UnityEngine;

namespace LORREDOR.Displayer.Themes
{
    /// <summary>
    /// Theme of a visual element, loaded from its asset bundle.
    /// </summary>
    public abstract class VisualElementThemeEntry
    {
        public string Id { get; private set; }

        public string Url { get; private set; }

        protected VisualElementThemeEntry(string id, string url)
        {
            Id = id;
            Url = url;
        }

        public void LoadResources(Action<VisualElementThemeEntry> onResourcesLoaded)
        {
            if (string.IsNullOrEmpty(Url) || DataLoadingManager.Instance == null)
            {
                Logger.LogError("Unable to load theme " + Id + " resources from " + Url + "\n");
                onResourcesLoaded?.Invoke(this);
                return;
            }

            DataLoadingManager.Instance.GetAssetBundle("theme_" + Id, Url, Url, (assetBundle, url) =>
            {
                if (assetBundle == null)
                {
                    Logger.LogError("Unable to load theme " + Id + " asset bundle : " + url + "\n");
                }
                else
                {
                    OnAssetBundleLoaded(assetBundle);
                }

                onResourcesLoaded?.Invoke(this);
            });
        }

        protected abstract void OnAssetBundleLoaded(AssetBundle assetBundle);
    }
}
