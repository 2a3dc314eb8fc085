// Stand-in for UnityEngine.Collider (Unity engine): no physics is simulated.
namespace UnityEngine
{
    public class Collider : Component
    {
    }
}
