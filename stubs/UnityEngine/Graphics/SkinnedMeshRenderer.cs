// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine): no bones are animated, so a baked mesh is the shared mesh.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        protected override Mesh BoundsMesh => sharedMesh;

        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null)
            {
                mesh.CopyFrom(sharedMesh);
            }
            else
            {
                mesh.Clear();
            }
        }
    }
}
