/*
 * Makes its camera render into a 312 by 312 texture while the component is enabled, and exposes
 * that texture and a PreviewRoot transform.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PreviewCamera : MonoBehaviour
{
    // field
    [SerializeField] private Transform m_PreviewRoot;

    private RenderTexture m_PreviewTexture;
    private Camera m_Camera;

    // property
    public Transform PreviewRoot
    {
        get { return m_PreviewRoot; }
    }

    public RenderTexture PreviewTexture
    {
        get { return m_PreviewTexture; }
    }

    // methods
    void Awake()
    {
        m_Camera = GetComponent<Camera>();
    }

    void OnEnable()
    {
        // A new texture is built on every enable and released on disable, so holders should read
        // PreviewTexture again after re-enabling.
        m_PreviewTexture = new RenderTexture(312, 312, 24, RenderTextureFormat.ARGB32);
        m_PreviewTexture.antiAliasing = 8;

        m_PreviewTexture.Create();

        m_Camera.targetTexture = PreviewTexture;
    }

    void OnDisable()
    {
        m_PreviewTexture.Release();

        m_Camera.targetTexture = null;
    }
}
