/*
 * Frames an orthographic camera on a set of GameObjects in one call, with no per-frame tracking.
 * Targets are projected to screen and boxed in pixels with padding. The box corners are then
 * projected back onto the plane through the camera and widened by m_TargetRadius along the
 * camera's right and up axes. UpdateCameraPosition measures that widened box in pixels again,
 * rescales the orthographic size so the box fills the view in its limiting direction, and moves
 * the camera to the box centre. OnDrawGizmos draws the same box for inspection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// The camera track the target which you add, use 'GetTargets' to get the target list
[RequireComponent(typeof(Camera))]
public class InstantCameraAdapter : MonoBehaviour
{
	// fields
	[SerializeField] private float m_TargetRadius = 0.5f;
	[SerializeField] private List<GameObject> m_Targets;
	/// <summary>
	/// Pixel padding applied to all four sides of the screen box before it is projected back.
	/// </summary>
	[SerializeField] private float m_BoundingBoxPadding;

	private Camera m_Camera;

	// properties
	public Camera Camera
	{
		get { return m_Camera; }
	}

    // methods
    void Awake()
    {
        m_Camera = GetComponent<Camera>();
    }

    private void OnDrawGizmos()
    {
        // m_Camera is set only in Awake, so the gizmos are skipped until Awake has run.
        if (m_Camera != null && m_Targets.Count > 0)
        {
            foreach (var t in m_Targets)
            {
                var screenPoint = m_Camera.WorldToScreenPoint(t.transform.position);
                // Setting z to zero puts each marker on the plane through the camera rather than
                // at the target's depth.
                screenPoint.z = 0f;
                var worldPosition = m_Camera.ScreenToWorldPoint(screenPoint);
                Gizmos.color = Color.white;
                Gizmos.DrawWireSphere(worldPosition, 0.3f);
            }

            var test = getCameraPlaneWorldBoundingBox();

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(test.Center, 0.2f);

            var max = test.Max;
            var min = test.Min;

            Gizmos.DrawLine(test.BottomRight, max);
            Gizmos.DrawLine(test.BottomRight, min);
            Gizmos.DrawLine(test.TopLeft, min);
            Gizmos.DrawLine(test.TopLeft, max);
            Gizmos.DrawCube(max, Vector3.one * 0.2f);
            Gizmos.DrawCube(min, Vector3.one * 0.2f);
            Gizmos.DrawCube(test.BottomRight, Vector3.one * 0.2f);
            Gizmos.DrawCube(test.TopLeft, Vector3.one * 0.2f);
        }
    }

    /// <summary>
    /// One-shot framing with no easing. The size is scaled by the box's pixel height over the camera's
    /// pixel height or width over its pixel width, so a box half the view tall at size 5 gives size 2.5.
    /// </summary>
    public void UpdateCameraPosition()
    {
        // With no targets the camera is left unchanged; the min/max box would otherwise be
        // infinite.
        if (m_Targets.Count == 0)
            return;

        // original world width and height
        float originHeight = 2f * m_Camera.orthographicSize;
        float originWidth = m_Camera.aspect * originHeight;

        // get world bounding pos, screen width and height
        var rect = getCameraPlaneWorldBoundingBox();
        // Max and TopLeft share the top edge, so their screen x difference is the box width in
        // pixels, radius margin included.
        float rectWidth = (m_Camera.WorldToScreenPoint(rect.Max) - m_Camera.WorldToScreenPoint(rect.TopLeft)).x;
        // TopLeft and Min share the left edge, so their screen y difference is the height.
        float rectHeight = (m_Camera.WorldToScreenPoint(rect.TopLeft) - m_Camera.WorldToScreenPoint(rect.Min)).y;
        float rectAspect = rectWidth / rectHeight;

        // target world aspect have to be container
        float targetAspect = originWidth / originHeight;

        float newOrthographicSize = m_Camera.orthographicSize;

        // A box that is relatively taller than the view is limited by height; for example, a 16:9
        // view and a 400 by 400 px box use the height ratio.
        if (targetAspect > rectAspect)
        {
            newOrthographicSize = m_Camera.orthographicSize * (rectHeight / m_Camera.pixelHeight);
        }
        else
        {
            newOrthographicSize = m_Camera.orthographicSize * (rectWidth / m_Camera.pixelWidth);
        }

        m_Camera.orthographicSize = newOrthographicSize;
        // The centre lies on the camera's own plane, so the move is sideways in view space and
        // keeps the distance along the view direction.
        m_Camera.transform.position = rect.Center;
    }

    public void SetTargets(List<GameObject> targets)
	{
		m_Targets = new List<GameObject>(targets);
	}

	public void AddTarget(GameObject target)
	{
		m_Targets.Add(target);
	}

	public void RemoveTargets(GameObject target)
	{
		m_Targets.Remove(target);
	}

	public ReadOnlyCollection<GameObject> GetTargets()
	{
		return m_Targets.AsReadOnly();
	}

    /// <summary>
    /// World-space box points; the names follow screen orientation, with Max at top-right and Min
    /// at bottom-left.
    /// </summary>
    private struct Rect3D
    {
        public Vector3 Center;
        public Vector3 Max;
        public Vector3 Min;
        public Vector3 BottomRight;
        public Vector3 TopLeft;

        public Rect3D(Vector3 pos, Vector3 max, Vector3 min, Vector3 right, Vector3 up)
        {
            Center = pos;
            Max = max;
            Min = min;
            BottomRight = right;
            TopLeft = up;
        }
    }

    private Rect3D getCameraPlaneWorldBoundingBox()
    {
        var screenRect = getScreenBoundingBox();

        // Vector2 values convert to Vector3 with z 0, so every point maps onto the plane through
        // the camera.
        var screenPosition = screenRect.center;
        var screenMax = screenRect.max;
        var screenMin = screenRect.min;
        var screenBottomRight = new Vector3(screenRect.max.x, screenRect.min.y);
        var screenTopLeft = new Vector3(screenRect.min.x, screenRect.max.y);

        var worldPosition = m_Camera.ScreenToWorldPoint(screenPosition);
        var worldMax = m_Camera.ScreenToWorldPoint(screenMax);
        var worldMin = m_Camera.ScreenToWorldPoint(screenMin);
        var worldBottomRight = m_Camera.ScreenToWorldPoint(screenBottomRight);
        var worldTopLeft = m_Camera.ScreenToWorldPoint(screenTopLeft);

        var up = m_Camera.transform.up * m_TargetRadius;
        var right = m_Camera.transform.right * m_TargetRadius;

        // Each corner is pushed outward by the radius along both axes, while Center stays unmoved.
        return new Rect3D(worldPosition, 
            worldMax + up + right,
            worldMin - (up + right),
            worldBottomRight - up + right,
            worldTopLeft - right + up);
    }

    private Rect getScreenBoundingBox()
    {
        float minX = float.PositiveInfinity, maxX = float.NegativeInfinity, minZ = float.PositiveInfinity, maxZ = float.NegativeInfinity;

        foreach (var target in m_Targets)
        {
            var screenPoint = m_Camera.WorldToScreenPoint(target.transform.position);

            minX = Mathf.Min(minX, screenPoint.x);
            minZ = Mathf.Min(minZ, screenPoint.y);
            maxX = Mathf.Max(maxX, screenPoint.x);
            maxZ = Mathf.Max(maxZ, screenPoint.y);
        }

        return Rect.MinMaxRect(minX - m_BoundingBoxPadding, minZ - m_BoundingBoxPadding, maxX + m_BoundingBoxPadding, maxZ + m_BoundingBoxPadding);
    }
}
