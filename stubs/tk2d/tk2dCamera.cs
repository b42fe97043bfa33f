// Stand-in for the 2D Toolkit (tk2d) camera and camera anchor. tk2dCamera applies its settings' viewport rect to its
// Camera; tk2dCameraAnchor places its object at a screen corner/edge/centre of a camera plus a pixel offset, each
// frame while enabled. Written for this project.
using UnityEngine;

public class tk2dCameraSettings
{
    public Rect rect = new Rect(0f, 0f, 1f, 1f);
}

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    public tk2dCameraSettings CameraSettings = new tk2dCameraSettings();

    void LateUpdate()
    {
        GetComponent<Camera>().rect = CameraSettings.rect;
    }
}

public class tk2dCameraAnchor : MonoBehaviour
{
    public tk2dBaseSprite.Anchor AnchorPoint = tk2dBaseSprite.Anchor.UpperLeft;
    // When unset, the first camera whose culling mask holds this object's layer, else Camera.main.
    public Camera AnchorCamera;
    public Vector2 AnchorOffsetPixels;

    public void ForceUpdateTransform()
    {
        Camera cam = AnchorCamera != null ? AnchorCamera : FindCamera();
        if (cam == null)
        {
            return;
        }
        Rect r = cam.pixelRect;
        int a = (int)AnchorPoint;
        float x = r.x + r.width * (a % 3) / 2f + AnchorOffsetPixels.x;
        float y = r.y + r.height * (a / 3) / 2f + AnchorOffsetPixels.y;
        Vector3 position = transform.position;
        float depth = Vector3.Dot(position - cam.transform.position, cam.transform.forward);
        Vector3 world = cam.ScreenToWorldPoint(new Vector3(x, y, depth));
        transform.position = new Vector3(world.x, world.y, position.z);
    }

    void LateUpdate()
    {
        ForceUpdateTransform();
    }

    Camera FindCamera()
    {
        foreach (Camera cam in Camera.allCameras)
        {
            if ((cam.cullingMask & (1 << gameObject.layer)) != 0)
            {
                return cam;
            }
        }
        return Camera.main;
    }
}
