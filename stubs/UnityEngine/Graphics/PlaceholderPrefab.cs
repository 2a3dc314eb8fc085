// Stand-in for a prefab asset whose content is not available (asset bundles, resources): a named unit cube.
namespace UnityEngine
{
    internal static class PlaceholderPrefab
    {
        /// <summary>A prefab asset outside the scene: a game object of that name with a unit cube mesh and a renderer.</summary>
        internal static GameObject Create(string name)
        {
            var prefab = new GameObject(name, false);
            prefab.AddComponent<MeshFilter>().sharedMesh = Mesh.CreateUnitCube();
            prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            return prefab;
        }
    }
}
