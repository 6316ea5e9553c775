/*
 * Camera image effect that draws height fog with the Hidden/HeightFog shader. Each rendered frame
 * it builds world-space rays from the camera to the four far-plane corners. It passes them to the
 * material with the camera position, forward direction, near distance, fog colour, edge height and
 * slope, and sets the orthographic keyword to match the camera. It then turns on the depth texture
 * and blits source to destination through the material. It needs a Camera on the same object,
 * fetched in Awake.
 */
using UnityEngine;

public class HeightFog : MonoBehaviour {

	[SerializeField]
	private float m_Slope = 0.01f;
	[SerializeField]
	private float m_EdgeHeight;
	[SerializeField]
	private Color m_FogColor = new Color(1,1,1,1);

	private Material m_EffectMaterial;
	private Camera m_Camera;

	private void Awake() {
		m_EffectMaterial = new Material(Shader.Find("Hidden/HeightFog"));
		m_Camera = GetComponent<Camera>();
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dst) {
		var camTrans = m_Camera.transform;

		var cameraPos = (Vector4)camTrans.position;

        var camNear = m_Camera.nearClipPlane;
        var camFar = m_Camera.farClipPlane;
        var camFov = m_Camera.fieldOfView;
        var camAspect = m_Camera.aspect;

        var frustumCorners = Matrix4x4.identity;

        var fovWHalf = camFov * 0.5f;

        // These are the near plane's half-extents: the near distance times tan of half the
        // vertical FOV gives the half height, and multiplying by aspect gives the half width. With
        // FOV 60, near 0.3 and aspect 16/9, toTop is about 0.173 and toRight about 0.308.
        var toRight = camTrans.right * camNear * Mathf.Tan (fovWHalf * Mathf.Deg2Rad) * camAspect;
        var toTop = camTrans.up * camNear * Mathf.Tan (fovWHalf * Mathf.Deg2Rad);

        var topLeft = (camTrans.forward * camNear - toRight + toTop);
        // Scaling by far/near stretches each corner ray from the near plane out to the far plane.
        // All four corner rays have the same length, so one scale serves them all.
        var camScale = topLeft.magnitude * camFar/camNear;

        topLeft.Normalize();
        topLeft *= camScale;

        var topRight = (camTrans.forward * camNear + toRight + toTop);
        topRight.Normalize();
        topRight *= camScale;
		
        var bottomRight = (camTrans.forward * camNear + toRight - toTop);
        bottomRight.Normalize();
        bottomRight *= camScale;

        var bottomLeft = (camTrans.forward * camNear - toRight - toTop);
        bottomLeft.Normalize();
        bottomLeft *= camScale;

        // Rows go top-left, top-right, bottom-right, bottom-left.
        frustumCorners.SetRow (0, topLeft);
        frustumCorners.SetRow (1, topRight);
        frustumCorners.SetRow (2, bottomRight);
        frustumCorners.SetRow (3, bottomLeft);

        var camDir = (Vector4)camTrans.forward;
        // The near distance goes in the w component so one vector carries both values.
        camDir.w = camNear;

		// set shader uniform
		m_EffectMaterial.SetFloat("_EdgeHeight"	, m_EdgeHeight);
		m_EffectMaterial.SetFloat("_Slope", m_Slope);

		m_EffectMaterial.SetColor("_Color", m_FogColor);

		m_EffectMaterial.SetMatrix ("_FrustumCornersWS", frustumCorners);
		m_EffectMaterial.SetVector ("_CameraWS", cameraPos);
		m_EffectMaterial.SetVector ("_CameraDir", camDir);

		if (m_Camera.orthographic) 
		{
			m_EffectMaterial.EnableKeyword("CAMERA_ORTHOGRAPHIC");
		} 
		else 
		{
			m_EffectMaterial.DisableKeyword("CAMERA_ORTHOGRAPHIC");
		}
		
		// Set every frame so the camera produces a depth texture for the effect.
		m_Camera.depthTextureMode = DepthTextureMode.Depth;
		Graphics.Blit(src, dst, m_EffectMaterial);
	}
}
