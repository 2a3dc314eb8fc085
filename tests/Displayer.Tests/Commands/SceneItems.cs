using Displayer.Tests.Display;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

namespace Displayer.Tests.Commands
{
    /// <summary>
    /// Items made in code in the open scene: a generic item with its model, under a parent node,
    /// with a pickable unit cube as its asset.
    /// </summary>
    internal static class SceneItems
    {
        /// <summary>
        /// The item gets id -1 and goes under the root node when no parent is given.
        /// </summary>
        public static GenericItem Add(string name, Vector3 position, Node parent = null)
        {
            var itemObject = new GameObject(name);
            var item = itemObject.AddComponent<GenericItem>();
            item.Init(-1, new ItemModel());
            item.Parent = parent != null ? parent : SceneManager.GetInstance().GetRootNode();
            item.Transform.position = position;

            var asset = new GameObject("asset");
            // Passing `false` keeps the asset's local transform at identity, so the cube is
            // centred on the item and has unit size.
            asset.transform.SetParent(item.Transform, false);
            asset.AddComponent<MeshFilter>().sharedMesh = UnitCube();
            asset.AddComponent<MeshRenderer>();
            asset.AddComponent<Pickable>();
            // The mesh, Pickable and collider let the mouse pick the item. UpdateBounds runs once
            // the asset is attached, so the item's bounds take in the cube.
            asset.AddComponent<CustomMeshCollider>().SetMesh(asset.GetComponent<MeshFilter>().sharedMesh, true);
            item.AssetTransform = asset.transform;
            item.UpdateBounds();
            return item;
        }

        /// <summary>The display on the guideline of the backend stand-in, once its items are loaded and it is editable.</summary>
        public static DisplaySession OpenEditable()
        {
            DisplaySession session = DisplaySession.Open();
            // Opening waits until scene-altering commands are no longer blocked, so the tests can
            // edit the scene.
            DisplaySession.RunUntil(() => !CommandManager.GetInstance().BlockCommandsAlteringScene);
            return session;
        }

        private static Mesh UnitCube()
        {
            var mesh = new Mesh();
            var vertices = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                // Bits 0, 1 and 2 of i pick the x, y and z corner. For example, i=5 (binary 101)
                // gives (0.5, -0.5, 0.5).
                vertices[i] = new Vector3((i & 1) - .5f, ((i >> 1) & 1) - .5f, ((i >> 2) & 1) - .5f);
            }
            mesh.vertices = vertices;
            // There are 12 triangles, two for each of the six faces, so 36 indices.
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            // The bounds come out centred on zero with size 1.
            mesh.RecalculateBounds();
            return mesh;
        }

        public static CommandManager History => CommandManager.GetInstance();

        public static ManipulationsManager Manipulations => ManipulationsManager.GetInstance();

        /// <summary>Does the command, checks, undoes, checks, redoes, checks.</summary>
        public static void DoUndoRedo<T>(System.Action done, System.Action undone, params object[] args) where T : LORREDOR.Command.ICommand
        {
            // If the manager refuses the command, the test fails here, so the checks below never
            // run against an unchanged scene.
            Xunit.Assert.True(History.SetCommand<T>(args));
            done();
            History.Undo();
            undone();
            History.Redo();
            // The done check runs a second time so that redo must rebuild the same state the first
            // do made.
            done();
        }
    }
}
