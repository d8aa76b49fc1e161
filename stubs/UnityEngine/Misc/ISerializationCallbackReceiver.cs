// Stand-in for UnityEngine.ISerializationCallbackReceiver (Unity engine): called by JsonUtility around (de)serialization.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
