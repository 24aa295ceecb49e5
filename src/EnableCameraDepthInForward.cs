using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour {
  // Start is called before the first frame update
  void Start() {
    Set();
  }

  private void Set() {
    // Only None is replaced by Depth; any mode set elsewhere is kept.
    if(GetComponent<Camera>().depthTextureMode == DepthTextureMode.None) {
      GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
    }
  }
}
