// A plain stand-in for the Kinect v2 sensor and the asset classes over it: the background
// removal and portrait background components, answering from a frame the host loads. No
// background removal is done here; Instance stays null unless the component is in the scene.
using UnityEngine;

public class BackgroundRemovalManager : MonoBehaviour
{
    public static BackgroundRemovalManager Instance;

    void Awake() { Instance = this; }
    void OnDestroy() { if (Instance == this) Instance = null; }

    /// <summary>Always false: the stand-in removes no background.</summary>
    public bool IsBackgroundRemovalInitialized() { return false; }
}

public class PortraitBackground : MonoBehaviour
{
    public static PortraitBackground Instance;

    void Awake() { Instance = this; }
    void OnDestroy() { if (Instance == this) Instance = null; }

    /// <summary>The pixel rect of the camera on this object, else the whole screen.</summary>
    public Rect GetBackgroundRect()
    {
        Camera cam = GetComponent<Camera>();
        return cam ? cam.pixelRect : new Rect(0, 0, Screen.width, Screen.height);
    }
}
