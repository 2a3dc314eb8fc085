/*
 * Keeps the library panel's state in memory: the scene item count, the current inspectable, and a
 * text and click action per item. The count changes only when RefreshSceneItemsCount is called.
 * RefreshInspector does nothing, and the width is always 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// The library panel: scene items count, inspector and contextual buttons of items.
    /// </summary>
    public class LibraryController : ILibraryController
    {
        private readonly Dictionary<Item, KeyValuePair<string, Action>> m_bindings = new Dictionary<Item, KeyValuePair<string, Action>>();

        public int SceneItemsCount { get; private set; }

        public InspectableObject Inspectable { get; private set; }

        public void RefreshSceneItemsCount()
        {
            // Counts the active loaded Items with a non-negative m_id that are not deleted. Each
            // call scans the whole scene.
            SceneItemsCount = UnityEngine.Object.FindObjectsOfType<Item>().Count(item => item.m_id >= 0 && !item.IsDeleted);
        }

        public void SetInspectable(InspectableObject obj)
        {
            Inspectable = obj;
        }

        public void Bind(Item item, string text, Action onClickCallback)
        {
            // Binding an item again replaces its earlier text and action.
            m_bindings[item] = new KeyValuePair<string, Action>(text, onClickCallback);
        }

        public void Unbind(Item item)
        {
            m_bindings.Remove(item);
        }

        public void RefreshInspector()
        {
        }

        public bool ClearInspector(InspectableObject inspectableObject)
        {
            // Clears only when the given object is the current one, so an old inspectable cannot
            // clear a newer one. Returns whether it cleared.
            if (inspectableObject == null || Inspectable != inspectableObject)
            {
                return false;
            }
            Inspectable = null;
            return true;
        }

        public bool SynchronizeInspector(InspectableObject inspectableObject)
        {
            // Replaces the current inspectable unconditionally; passing null clears it and returns
            // false.
            Inspectable = inspectableObject;
            return inspectableObject != null;
        }

        public float GetLibraryWidth()
        {
            return 0f;
        }
    }
}
