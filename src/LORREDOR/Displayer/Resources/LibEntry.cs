/*
 * Shares one catalog item and its visual representation among every scene element that uses it,
 * through a static Library keyed by id. Each element registers with AddReference and leaves with
 * RemoveReference. When the count returns to zero, the entry removes itself from the Library,
 * releases its textures from the asset manager and destroys its visual source. The visual source
 * is built asynchronously by CreateVisualRepresentation, and only after the ready callback has
 * stored it can Instantiate produce copies for scene elements.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Resources
{
    [Serializable]
    public class LibEntry
    {
        /// <summary>
        /// Contains all lib entries referenced by items in the scene.  
        /// </summary>
        public static Dictionary<string, LibEntry> Library { get; private set; } = new Dictionary<string, LibEntry>();

        [field: SerializeReference]
        public ICatalogItem CatalogItem { get; private set; }

        /// <summary>
        /// Contains all non deleted scene elements that reference this lib entry.
        /// </summary>
        public List<Transform> NonDeletedReferences { get; } = new List<Transform>();

        /// <summary>
        /// Null until the creator reports back; Instantiate copies from it rather than handing it
        /// out.
        /// </summary>
        public IVisualRepresentation VisualRepresentationSource { get; private set; }

        /// <summary>
        /// Counter of how many references to the lib entry already exist. 
        /// </summary>
        private int _referenceCount;
        /// <summary>
        /// The caller's callback, kept until the visual representation is ready; a second
        /// CreateVisualRepresentation call replaces it.
        /// </summary>
        private Action<LibEntry> _onLibEntryReady;

        private readonly AssetManager _assetManager;

        /// <summary>
        /// Shared by all entries to log how many visual representations are still being created.
        /// </summary>
        private static int LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT = 0;

        public LibEntry(ICatalogItem catalogItem)
        {
            // A null catalog item is rejected at once, so CatalogItem is never null afterwards.
            CatalogItem = catalogItem ?? throw new NullReferenceException(nameof(catalogItem));
            VisualRepresentationSource = null;
            _referenceCount = 0;
            _onLibEntryReady = null;
            _assetManager = AssetManager.GetInstance();
        }

        public bool HasVisualRepresentation => VisualRepresentationSource != null;

        public static LibEntry GetLibEntry(string libEntryId)
        {
            LibEntry entry = null;
            if (libEntryId != null)
                Library.TryGetValue(libEntryId, out entry);
            return entry;
        }

        /// <summary>
        /// Returns the keys of entries whose catalog item is disabled, and the sum of their
        /// non-deleted references. Two disabled entries with 3 and 2 references give two ids and 5.
        /// </summary>
        public static (List<string> externalIds, int nItem) GetDeactivatedItemsExternalIdsAndCount()
        {
            var externalIds = new List<string>();
            var count = 0;

            foreach (var libEntry in Library)
            {
                if (!libEntry.Value.CatalogItem.IsEnabled)
                {
                    externalIds.Add(libEntry.Key);
                    count += libEntry.Value.NonDeletedReferences.Count;
                }
            }

            return (externalIds, nItem: count);
        }

        public static (List<string> externalIds, int nItem) GetArchivedItemsExternalIdsAndCount()
        {
            var externalIds = new List<string>();
            var count = 0;

            foreach (var libEntry in Library)
            {
                if (libEntry.Value.CatalogItem.IsArchived)
                {
                    externalIds.Add(libEntry.Key);
                    count +=  libEntry.Value.NonDeletedReferences.Count;
                }
            }

            return (externalIds, nItem: count);
        }

        /// <summary>
        /// Returns null, with a logged error, when the source is not ready yet or when copying it
        /// throws.
        /// </summary>
        public IVisualRepresentation Instantiate()
        {
            if (VisualRepresentationSource == null)
            {
                Logger.LogError($"Unable to instantiate lib entry : {CatalogItem.Id} because VisualRepresentationSource is undefined\n");
                return null;
            }

            try
            {
                return new VisualRepresentation(VisualRepresentationSource);
            }
            catch (Exception ex)
            {
                Logger.LogError($"Can't instantiate a visual representation.\n{ex}");
                return null;
            }
        }

        public void AddReference(Transform refTransform)
        {
            ++_referenceCount;
            NonDeletedReferences.Add(refTransform);
        }

        /// <summary>
        /// When isAlreadyDeleted is true, NonDeletedReferences is left unchanged, but the count
        /// still drops.
        /// </summary>
        public void RemoveReference(Transform refTransform, bool isAlreadyDeleted)
        {
            --_referenceCount;

            if (!isAlreadyDeleted)
                NonDeletedReferences.Remove(refTransform);

            if (_referenceCount == 0)
            {
                Logger.Log($"No more references on lib entry : {CatalogItem.Id}. Destroying all resources!\n");

                // The entry is removed by its catalog id, so it must have been stored in Library
                // under that same id.
                Library.Remove(CatalogItem.Id);

                RemoveReferenceToAllFacingTextures();
                DestroyVisualRepresentationSource();
            }
        }

        public void CreateVisualRepresentation(Action<LibEntry> onLibEntryReady)
        {
            // Counted as waiting until OnVisualRepresentationReady decrements it.
            ++LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT;

            Logger.Log(
                $"Start creating visual representation of lib entry : {CatalogItem.Id}. Lib entries waiting for visual represenytation : {LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT}\n",
                Logger.DebugMask.Resource);

            _onLibEntryReady = onLibEntryReady;
            var creator = new VisualRepresentationCreator();
            creator.Create(CatalogItem, OnVisualRepresentationReady);
        }

        private void OnVisualRepresentationReady(IVisualRepresentation visualRepresentation)
        {
            VisualRepresentationSource = visualRepresentation;

            --LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT;

            Logger.Log($"Lib entry : {CatalogItem.Id} visual representation available. Lib entries waiting for visual representation : {LIB_ENTRIES_WAITING_FOR_VISUAL_REPRESENTATION_COUNT}\n", Logger.DebugMask.Resource);

            // The callback receives this entry after the source is set, so it can call Instantiate
            // right away.
            _onLibEntryReady?.Invoke(this);
        }

        private void RemoveReferenceToAllFacingTextures()
        {
            if (CatalogItem.TextureLocation != null)
                _assetManager.RemoveReferenceOnTexture(CatalogItem.TextureLocation.Id);

            if (!CatalogItem.HasVariantInfo)
                return;

            // Tracks ids already released so that variants sharing a texture release it only once;
            // three variants on the same texture cause one release.
            List<string> usedTextures = new List<string>();

            foreach (var variantInfo in CatalogItem.VariantInfoLists.All)
            {
                if (variantInfo?.TextureLocation != null && !usedTextures.Contains(variantInfo.TextureLocation.Id))
                {
                    _assetManager.RemoveReferenceOnTexture(variantInfo.TextureLocation.Id);
                    usedTextures.Add(variantInfo.TextureLocation.Id);
                }
            }
        }

        private void DestroyVisualRepresentationSource()
        {
            if (VisualRepresentationSource != null)
            {
                VisualRepresentationSource.Destroy(false);
                // Clearing the field makes HasVisualRepresentation false, and Instantiate then
                // refuses to copy.
                VisualRepresentationSource = null;
            }
        }
    }
}
