// Stand-in for UnityEngine.ISerializationCallbackReceiver (Unity engine): called around serialization (Instantiate, JsonUtility).
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
