/*
 * Keeps an inactive instance of the bay theme prefab and looks up its parts by name. When the base
 * class delivers the asset bundle, the bundle's prefab is instantiated and kept as the template.
 * GetPart then searches every descendant, inactive ones included, for a case-insensitive name
 * match. Before loading, or when the bundle had no prefab, GetPart returns null.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Themes
{
    /// <summary>
    /// Bay theme: a template object whose children are the bay parts.
    /// </summary>
    public class BayThemeEntry : VisualElementThemeEntry
    {
        private GameObject m_themeTemplateObject;

        public BayThemeEntry(string id, string url) : base(id, url)
        {
        }

        public void SetThemeTemplateObject(GameObject themeTemplateObject)
        {
            m_themeTemplateObject = themeTemplateObject;
            if (m_themeTemplateObject != null)
            {
                // The template is deactivated so it does not show in the scene; its parts are
                // reached through it.
                m_themeTemplateObject.SetActive(false);
            }
        }

        public GameObject GetPart(string partName)
        {
            if (m_themeTemplateObject == null || string.IsNullOrEmpty(partName))
            {
                return null;
            }

            // Passing true includes inactive transforms, which is needed because the template
            // itself is inactive. The first match in hierarchy order is returned.
            foreach (Transform part in m_themeTemplateObject.GetComponentsInChildren<Transform>(true))
            {
                // For example, "Shelf" matches a child named "SHELF"; the template's own transform
                // is never returned.
                if (part != m_themeTemplateObject.transform && string.Equals(part.name, partName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return part.gameObject;
                }
            }

            return null;
        }

        protected override void OnAssetBundleLoaded(AssetBundle assetBundle)
        {
            GameObject prefab = AssetbundleUtils.GetPrefabAsset(assetBundle);
            if (prefab == null)
            {
                Logger.LogError("Bay theme " + Id + " asset bundle does not contain any GameObject\n");
                return;
            }

            SetThemeTemplateObject(Object.Instantiate(prefab));
        }
    }
}
