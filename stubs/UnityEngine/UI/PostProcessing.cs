// Stand-in for the post-processing package (UnityEngine.PostProcessing) and ScriptableObject: a profile's effect switches and the camera behaviour holding it.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }
}

namespace UnityEngine.PostProcessing
{
    [System.Serializable]
    public class VignetteModel
    {
        public bool enabled = true;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public VignetteModel vignette = new VignetteModel();
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
