/*
 * Moves a glowing bulb along a curved arc from a source to a destination, with both ends raised by
 * PosOffset. The caller drives progress from 0 to 1 through updateProgress and then calls
 * endProgress. The bulb follows a moving target when Init is given a Transform.
 */
using UnityEngine;

public class ItemBulb : MonoBehaviour {
    [SerializeField] private MeshRenderer m_MeshRenderer;
    [SerializeField] private TrailRenderer m_TrailRenderer;
    [SerializeField] private bool m_SelfDestruct = true;

    private Vector3 PosOffset = Vector3.up * 0.4f;

    private Color m_Color;
    private Vector3 m_SrcPos;
    private Vector3 m_DestPos;
    private Transform m_DestObj;

    private Vector3 m_ControlPoint;


    /// <summary>
    /// Setting the color tints both the mesh and the trail, and skips either renderer when it is
    /// not assigned.
    /// </summary>
    public Color Color {
        get => m_Color;
        set {
            if (m_MeshRenderer) {
                m_MeshRenderer.material.color = value;
            }

            if (m_TrailRenderer) {
                m_TrailRenderer.material.color = value;
            }

            m_Color = value;
        }
    }

    public void Init(Vector3 src, Vector3 dest) {
        m_MeshRenderer.enabled = true;
        
        m_SrcPos = src + PosOffset;
        m_DestPos = dest + PosOffset;
        
        // The control point sits 2 units above the midpoint, so the arc peaks 1 unit above a
        // straight line between ends at the same height.
        m_ControlPoint =  (m_SrcPos + m_DestPos) / 2f;
        m_ControlPoint += Vector3.up * 2f;
    }

    public void Init(Vector3 src, Transform dest) {
        m_MeshRenderer.enabled = true;
        
        m_SrcPos = src + PosOffset;
        m_DestPos = dest.position + PosOffset;
        m_DestObj = dest;

        m_ControlPoint =  (m_SrcPos + m_DestPos) / 2f;
        m_ControlPoint += Vector3.up * 2f;
    }

    public void updateProgress(float progress) {
        if (GameUpdater.Instance != null && GameUpdater.Instance.GameState == InGameState.GameOver)
            m_MeshRenderer.enabled = false;

        // When a target Transform is set, the end point and control point are recomputed on every
        // call, so the arc bends toward the moving target.
        if (m_DestObj) {
            m_DestPos = m_DestObj.position + PosOffset;
            
            m_ControlPoint =  (m_SrcPos + m_DestPos) / 2f;
            m_ControlPoint += Vector3.up * 2f;
        }
        
        transform.position = bezierCurve(progress);
    }

    public void endProgress() {
        m_MeshRenderer.enabled = false;
        if (m_SelfDestruct) {
            // Destruction waits for the trail's lifetime, so the trail can fade after the mesh is
            // hidden.
            Destroy(gameObject, m_TrailRenderer.time);
        }
    }

    /// <summary>
    /// This is a quadratic Bezier curve built from nested Lerps. At progress 0.5 it returns 0.25 of
    /// the source, 0.5 of the control point and 0.25 of the destination.
    /// </summary>
    private Vector3 bezierCurve(float progress) {
        var p1 = Vector3.Lerp(m_SrcPos, m_ControlPoint, progress);
        var p2 = Vector3.Lerp(m_ControlPoint, m_DestPos, progress);

        return Vector3.Lerp(p1, p2, progress);
    }
}
