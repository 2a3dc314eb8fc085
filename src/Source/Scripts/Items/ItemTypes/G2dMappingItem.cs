using LORREDOR.Utils;

using System;
using System.Collections.Generic;
using UnityEngine;

using Utils = LORREDOR.Utils;

/// <summary>
/// G2d mapping item, handle shelf position and size retreival.
/// </summary>
public class G2dMappingItem : Item
{
    /// <summary>
    /// Class representing a Shelf in g2d metadata.
    /// </summary>
    public class ShelfMappingInfo
    {
        /// <summary>
        /// Self transform.
        /// </summary>
        public Transform shelfTransform;
        /// <summary>
        /// The x and y index of the Shelf.
        /// </summary>
        public int[] index;

        /// <summary>
        /// MeshFilter attached to shelf.
        /// </summary>
        private MeshFilter m_meshFilter;

        /// <summary>
        /// Gets the shelf size.
        /// </summary>
        /// <value>The shelf size.</value>
        public Vector3 ShelfSize
        {
            get
            {
                if (m_meshFilter != null)
                {
                    // Mesh bounds are scaled by the world scale, so a 1x1x1 mesh under a scale of
                    // (2, 0.5, 1) gives (2, 0.5, 1). The size is zero when the transform has no
                    // MeshFilter.
                    Vector3 shelfSize = m_meshFilter.sharedMesh.bounds.size;
                    shelfSize.Scale(shelfTransform.lossyScale);
                    return shelfSize;
                }

                return Vector3.zero;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        public ShelfMappingInfo()
        {
            shelfTransform = null;
            // index[0] is horizontal and index[1] vertical; the default is (0, 0).
            index = new int[2];
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="shelfTransform">Shelf transform.</param>
        /// <param name="horizontalIndex">X index.</param>
        /// <param name="verticalIndex">Y index.</param>
        public ShelfMappingInfo(Transform shelfTransform, int horizontalIndex, int verticalIndex)
        {
            this.shelfTransform = shelfTransform;
            index = new int[2];
            index[0] = horizontalIndex;
            index[1] = verticalIndex;

            // The transform must carry a MeshRenderer. It is switched off so mapping shelves are
            // never drawn.
            m_meshFilter = shelfTransform.GetComponent<MeshFilter>();
            shelfTransform.GetComponent<MeshRenderer>().enabled = false;
        }
    }

    /// <summary>
    /// Bay mapping metadata.
    /// </summary>
    public class BayMappingInfo
    {
        /// <summary>
        /// Shelves info array of the Bay.
        /// </summary>
        public List<ShelfMappingInfo> shelfMappingInfos;

        /// <summary>
        /// constructor.
        /// </summary>
        public BayMappingInfo()
        {
            // Stays null until the first AddShelfInfo call.
            shelfMappingInfos = null;
        }

        /// <summary>
        /// Add a new shelf to bay.
        /// </summary>
        /// <param name="shelfTransform">The self.</param>
        /// <param name="horizontalIndex">The x index of the Shelf.</param>
        /// <param name="verticalIndex">The y index of the Shelf.</param>
        public void AddShelfInfo(Transform shelfTransform, int horizontalIndex, int verticalIndex)
        {
            if (shelfMappingInfos == null)
            {
                shelfMappingInfos = new List<ShelfMappingInfo>();
            }

            shelfMappingInfos.Add(new ShelfMappingInfo(shelfTransform, horizontalIndex, verticalIndex));
        }
    }

    /// <summary>
    /// A G2d Item does not have blister behavior.
    /// </summary>
    /// <value><c>true</c> if it can have blister behavior; otherwise, <c>false</c>.</value>
    public override bool CanHaveBlisterBehaviour
    {
        get { return false; }
    }

    /// <summary>
    /// The bay mapping array of the G2dItem.
    /// </summary>
    private Dictionary<int, BayMappingInfo> m_bayMappingInfos;

    /// <summary>
    /// Determines whether this instance has mapping infos.
    /// </summary>
    /// <returns><c>true</c> if this instance has mapping infos; otherwise, <c>false</c>.</returns>
    public bool HasMappingInfos
    {
        // m_bayMappingInfos is created by ParseG2dMapping, which runs from OnLoaded and
        // OnPostClone.
        get { return m_bayMappingInfos.Count > 0; }
    }

    /// <summary>
    /// Gets the shelf transform of shelf with index at bay index.
    /// </summary>
    /// <returns><c>true</c>, if shelf transform was found, <c>false</c> otherwise.</returns>
    /// <param name="bayIndex">Bay index.</param>
    /// <param name="shelfMappingIndex">Shelf mapping index.</param>
    /// <param name="shelfTransform">Shelf transform.</param>
    /// <param name="shelfSize">Shelf size.</param>
    public bool GetShelfInfo(int bayIndex, int[] shelfMappingIndex, out Transform shelfTransform, out Vector3 shelfSize)
    {
        // shelfMappingIndex needs at least two entries. The first shelf with a matching pair wins.
        // On failure the outputs stay null and zero, and an error is logged.
        bool hasShelf = false;

        shelfTransform = null;
        shelfSize = Vector3.zero;

        BayMappingInfo bayMappingInfo = null;
        if (m_bayMappingInfos.TryGetValue(bayIndex, out bayMappingInfo))
        {
            // search for the shelf with the matching index
            for (int i = 0; i < bayMappingInfo.shelfMappingInfos.Count; i++)
            {
                ShelfMappingInfo shelfInfo = bayMappingInfo.shelfMappingInfos[i];
                if (shelfInfo.index[0] == shelfMappingIndex[0] && shelfInfo.index[1] == shelfMappingIndex[1])
                {
                    shelfTransform = shelfInfo.shelfTransform;
                    shelfSize = shelfInfo.ShelfSize;

                    hasShelf = true;
                    break;
                }
            }

            // unmatched index
            if (!hasShelf)
            {
                Logger.LogError("Unable to find Bay : " + bayIndex + " Shelf mapping info with index : ( " + shelfMappingIndex[0] + ", " + shelfMappingIndex[1] + " )\n");
            }
        }
        else
        {
            Logger.LogError("Unable to find Bay mapping info for bay with index : " + bayIndex + "\n");
        }

        return hasShelf;
    }

    /// <summary>
    /// Called after a clone operation is done.
    /// </summary>
    /// <param name="referenceNode">Reference pickable.</param>
    public override void OnPostClone(Node referenceNode)
    {
        base.OnPostClone(referenceNode);

        // The clone parses its own children into a new dictionary.
        ParseG2dMapping();
    }

    /// <summary>
    /// Parse all children in mapping transform.
    /// </summary>
    private void ParseG2dMapping()
    {
        // Rebuilds the mapping from scratch on each call, dropping anything parsed before.
        m_bayMappingInfos = new Dictionary<int, BayMappingInfo>();

        if (m_assetTransform != null)
        {
            // find mapping transform
            Transform mappingTransform = null;
            for (int i = 0; i < m_assetTransform.childCount; i++)
            {
                Transform child = m_assetTransform.GetChild(i);
                // The name match ignores case. If several children match, the last one wins
                // because the loop does not stop.
                if (child.name.ToLower().Equals("tag_g2dmapping"))
                {
                    mappingTransform = child;
                }
            }

            if (mappingTransform != null)
            {
                // split into bay
                for (int i = 0; i < mappingTransform.childCount; i++)
                {
                    Transform bay = mappingTransform.GetChild(i);

                    // Bay children must be named "bay_<int>" with exactly one underscore. "bay_3"
                    // is stored under index 3.
                    string[] nameTokens = bay.name.Split('_');
                    int bayId = -1;
                    if ((nameTokens != null) && (nameTokens.Length == 2))
                    {
                        // parse bay id
                        if (!int.TryParse(nameTokens[1], out bayId))
                        {
                            Logger.LogError("Unable to parse id in mapping transform : " + bay.name + "\n", bay);
                            bayId = -1;
                        }
                        else
                        {
                            if (nameTokens[0].ToLower().Equals("bay"))
                            {
                                int bayIndex = bayId;

                                BayMappingInfo mappingInfo = new BayMappingInfo();

                                // parse all shelves in bay
                                for (int j = 0; j < bay.childCount; j++)
                                {
                                    Transform shelf = bay.GetChild(j);

                                    nameTokens = shelf.name.Split('_');
                                    if ((nameTokens != null) && (nameTokens.Length == 2))
                                    {
                                        if (nameTokens[0].ToLower().Equals("shelf"))
                                        {
                                            int horizontalIndex = 0;
                                            int verticalIndex = 0;
                                            // Shelves are named "shelf_<v>" or "shelf_<h>-<v>".
                                            // "shelf_4" gives (0, 4) and "shelf_2-5" gives (2, 5).
                                            // Any part that fails to parse stays 0, and the shelf
                                            // is still added.
                                            string[] indexTokens = nameTokens[1].Split(new char[1] { '-' });

                                            if (indexTokens != null)
                                            {
                                                if (indexTokens.Length == 1)
                                                {
                                                    int mappingIndex = -1;
                                                    if (int.TryParse(nameTokens[1], out mappingIndex))
                                                    {
                                                        verticalIndex = mappingIndex;
                                                    }
                                                    else
                                                    {
                                                        Logger.LogError("Unable to parse vertical mapping index : " + nameTokens[1] + "\n", shelf);
                                                    }
                                                }
                                                else if (indexTokens.Length == 2)
                                                {
                                                    int mappingIndex = -1;
                                                    if (int.TryParse(indexTokens[0], out mappingIndex))
                                                    {
                                                        horizontalIndex = mappingIndex;
                                                    }
                                                    else
                                                    {
                                                        Logger.LogError("Unable to parse horizontal mapping index : " + indexTokens[0] + "\n", shelf);
                                                    }

                                                    if (int.TryParse(indexTokens[1], out mappingIndex))
                                                    {
                                                        verticalIndex = mappingIndex;
                                                    }
                                                    else
                                                    {
                                                        Logger.LogError("Unable to parse vertical mapping index : " + indexTokens[1] + "\n", shelf);
                                                    }
                                                }
                                                else
                                                {
                                                    Logger.LogError("Wrong mapping index vector size in : " + nameTokens[1] + "\n", shelf);
                                                }
                                            }

                                            mappingInfo.AddShelfInfo(shelf, horizontalIndex, verticalIndex);
                                        }
                                        else
                                        {
                                            // Unknown prefixes are only logged and then skipped.
                                            Logger.Log("Unsupported mapping info : '" + nameTokens[0] + "' in mapping transform : " + bay.name + "\n", bay);
                                        }
                                    }
                                    else
                                    {
                                        // A shelf name with the wrong token count logs the bay's
                                        // name, not the shelf's.
                                        Logger.LogError("Invalid mapping info : " + bay.name + "\n", bay);
                                    }
                                }

                                // Bays without any shelf are not stored, so every stored bay has a
                                // non-null shelf list. Two bays with the same index make Add
                                // throw.
                                if (mappingInfo.shelfMappingInfos != null)
                                {
                                    m_bayMappingInfos.Add(bayIndex, mappingInfo);
                                }
                            }
                            else
                            {
                                Logger.Log("Unsupported mapping info : '" + nameTokens[0] + "' in mapping transform : " + bay.name + "\n", bay);
                            }
                        }
                    }
                    else
                    {
                        Logger.LogError("Invalid mapping info : " + bay.name + "\n", bay);
                    }
                }
            }
            else
            {
                Logger.LogError("Unable to find g2dmapping tag!\n");
            }
        }
        else
        {
            Logger.LogError("Asset transform is undefined, unable to load g2d mapping info!\n");
        }
    }

    /// <summary>
    /// Called when a g2d mapping item has been loaded.
    /// </summary>
    /// <param name="success">If set to <c>true</c> success.</param>
    public override void OnLoaded(bool success)
    {
        // Parsing runs before base.OnLoaded, so the mapping is ready when the base runs.
        ParseG2dMapping();

        base.OnLoaded(success);
    }

    /// <summary>
    /// Gets the bay mapping info at index.
    /// </summary>
    /// <returns>The bay mapping info.</returns>
    /// <param name="bayIndex">Bay index.</param>
    public BayMappingInfo GetBayMappingInfo(int bayIndex)
    {
        // Unlike GetShelfInfo, a missing bay throws instead of logging and returning false.
        BayMappingInfo bayInfo = null;

        if (m_bayMappingInfos.TryGetValue(bayIndex, out bayInfo))
        {
            return bayInfo;
        }
        else
        {
            throw (new Exception("Unable to find Bay mapping info for bay with index : " + bayIndex + "\n"));
        }
    }
}
