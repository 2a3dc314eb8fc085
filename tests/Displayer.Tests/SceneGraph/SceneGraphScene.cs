using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

namespace Displayer.Tests.SceneGraph
{
    /// <summary>
    /// An editor scene on the engine stand-in: the project's layers, the scene manager (root node) and the collision manager.
    /// </summary>
    public sealed class SceneGraphScene : IDisposable
    {
        public SceneManager Scene { get; }
        public Node Root => Scene.GetRootNode();

        /// <summary>
        /// The host is created before any object so that the managers below are added under it; the
        /// instance is not kept.
        /// </summary>
        public SceneGraphScene(bool withManipulations = false)
        {
            new Player.Host();
            var managers = new GameObject("Managers");
            Scene = managers.AddComponent<SceneManager>();
            managers.AddComponent<CollisionManager>();
            if (withManipulations)
            {
                managers.AddComponent<ManipulationsManager>();
            }
            // One engine step after the managers are added, so they are started before a test
            // builds nodes under the root.
            EngineLoop.Step();
        }

        /// <summary>A generic item; with a box, a pickable unit cube (scaled) as its asset, as the asset loader equips meshes.</summary>
        public T Item<T>(Node parent, Vector3 position, Vector3? box = null, ItemModel model = null) where T : Item
        {
            var item = new GameObject(typeof(T).Name).AddComponent<T>();
            item.Parent = parent;
            item.Transform.position = position;
            // Id -1 and, when no model is given, a fresh ItemModel.
            item.Init(-1, model ?? new ItemModel());
            if (box != null)
            {
                // The box is attached after Init, as the asset loader does once a mesh is loaded.
                item.AssetTransform = Box(box.Value, item.Transform);
            }
            return item;
        }

        public GenericItem Item(Node parent, Vector3 position, Vector3? box = null) => Item<GenericItem>(parent, position, box);

        public static Transform Box(Vector3 size, Transform parent = null)
        {
            var box = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("SceneGraphBox"));
            box.AddComponent<CustomMeshCollider>();
            box.AddComponent<Snapable>();
            box.AddComponent<Pickable>();
            box.transform.localScale = size;
            // False keeps the local scale, so the box measures `size` in the parent's units; with
            // a null parent it stays at the scene root.
            box.transform.SetParent(parent, false);
            return box.transform;
        }

        /// <summary>A library source of boxed variants and the item's own copy of it, put under the item.</summary>
        public static IVisualRepresentation Representation(Item item, List<IVariant> laid, List<IVariant> hanging = null)
        {
            // The inner representation is the library source of the variants; the outer one is the
            // item's own copy made from it, and only that copy is placed under the item.
            var vr = new VisualRepresentation(new VisualRepresentation(laid, hanging));
            vr.Root.SetParent(item.Transform, false);
            item.VisualRepresentation = vr;
            return vr;
        }

        public static IVariant Variant(string id, Vector3 size, bool isDefault = true)
        {
            return new Variant(id, id, Box(size), size, false, isDefault);
        }

        public static void Near(Vector3 expected, Vector3 actual)
        {
            // The tolerance is a distance: with 1e-4, (1, 0, 0) and (1.00005, 0, 0) match.
            Xunit.Assert.True(Vector3.Distance(expected, actual) < 1e-4f, "expected " + expected + ", got " + actual);
        }

        public void Dispose()
        {
            // Clears the engine state so the next test starts from an empty scene.
            EngineLoop.Reset();
        }
    }
}
