/*
 * Tells whether a world point lies in front of the camera and inside its viewport, edges included.
 */
using UnityEngine;

public static class CameraExtension
{
    public static bool CanSeePoint(this Camera camera, Vector3 point)
    {
        Vector3 viewportPoint = camera.WorldToViewportPoint(point);

        return viewportPoint.z > 0
            && viewportPoint.x <= 1 && viewportPoint.x >= 0
            && viewportPoint.y <= 1 && viewportPoint.y >= 0;
    }
}
