// Stand-in for UnityEngine.MeshCollider (Unity engine): holds its mesh; no physics is simulated.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }
}
