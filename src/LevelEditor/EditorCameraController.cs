/*
 * Pans and zooms an orthographic editor camera from Rewired input. ReloadCameraSetupForLevel
 * frames the level's grid through the adapter, stores the world positions of the first and last
 * cells as pan bounds, and sets the zoom limits. Each frame, Update turns drag, pointer or axis
 * input into a pan and zoom input into a new target orthographic size. LateUpdate then eases the
 * real size toward that target. Pans and zooms raise events before they take effect.
 */
using System;
using UnityEngine;

namespace LevelEditor
{
    public class EditorCameraController : MonoBehaviour
    {
        [SerializeField] private Camera m_Camera = null;
        [SerializeField] private InstantCameraAdapter m_InstantCameraAdapter = null;

        /// <summary>
        /// Pan distance in world units per frame at full input; MoveCamera does not scale it by
        /// frame time.
        /// </summary>
        private float m_CameraMovementFullSpeed = 0.4f;
        private float m_CameraModifiedMovementMultiplier = 2.0f;
        private float m_DragCameraMultiplier = 0.165f;
        private float m_CameraZoomSpeed = 1.20f;
        private float m_CameraLerpSpeed = 3.5f;
        private float m_CameraModifiedZoomMultiplier = 2.0f;
        private float m_MaxCameraOrthoSize = 10f;
        
        /// <summary>
        /// Zoom goal that LateUpdate eases toward. Panning sets it to the live size, which stops
        /// any zoom still in progress.
        /// </summary>
        private float m_TargetCameraOrthoSize;

        private Vector3 m_BoundingMin;
        private Vector3 m_BoundingMax;
        /// <summary>
        /// Horizontal plane at y = 0, where the pan clamp finds the ground point under the view
        /// ray.
        /// </summary>
        private Plane m_BoundingPlane;

        public event Action OnOperateCamera = delegate { };
        public event Action<Vector2> OnMoveCamera = delegate { };
        public event Action<float> OnZoomCamera = delegate { };

        /// <summary>
        /// Takes the lower bound from the cell at (0,0) and the upper bound from the cell at
        /// LevelSize - (1,1); for a 6x4 level that is (5,3). For a 1x1 level both positions are
        /// (0,0), so only the lower bound is updated.
        /// </summary>
        public void ReloadCameraSetupForLevel(LevelCanvas lvl)
        {
            var list = new System.Collections.Generic.List<GameObject>();
            var minPos = Vector2Int.zero;
            var maxPos = lvl.LevelSize - Vector2Int.one;

            foreach (GridPlaceholder placeholder in lvl.LevelGridPlaceholders)
            {
                list.Add(placeholder.gameObject);
                if (placeholder.Position == minPos)
                {
                    m_BoundingMin = placeholder.transform.position;
                }
                else if (placeholder.Position == maxPos)
                {
                    m_BoundingMax = placeholder.transform.position;
                }
            }

            m_InstantCameraAdapter.SetTargets(list);
            m_InstantCameraAdapter.UpdateCameraPosition();

            // The target is kept at 5 or more, the same floor ZoomCamera clamps to.
            if (m_InstantCameraAdapter.Camera.orthographicSize < 5)
            {
                m_TargetCameraOrthoSize = 5;
            }
            else
            {
                m_TargetCameraOrthoSize = m_InstantCameraAdapter.Camera.orthographicSize;
            }

            // The zoom-out limit is 10, or the framed size when the level needs more.
            if(m_InstantCameraAdapter.Camera.orthographicSize > 10)
            {
                m_MaxCameraOrthoSize = m_InstantCameraAdapter.Camera.orthographicSize;
            }
            else
            {
                m_MaxCameraOrthoSize = 10;
            }
        }

        /// <summary>
        /// These bounds span -5..5 on x and z until a level is loaded. The target equals the
        /// current size, so LateUpdate starts idle.
        /// </summary>
        private void Awake()
        {
            m_TargetCameraOrthoSize = m_Camera.orthographicSize;
            m_BoundingMin = new Vector3(-5.0f, 0, -5.0f);
            m_BoundingMax = new Vector3(5.0f, 0, 5.0f);
            m_BoundingPlane = new Plane(Vector3.up, 0);
        }

        private void Update()
        {
            Vector2 cameraAxis2d = Vector2.zero;

            // The drag button, or CameraModifier held together with Paint, turns the negated
            // pointer delta (times 0.165) into a pan. Otherwise the camera axes are used.
            if (EditorInputController.Instance.RewiredPlayer.GetButton("DragCamera"))
            {
                cameraAxis2d = m_DragCameraMultiplier * -EditorInputController.Instance.RewiredPlayer.GetAxis2D("PointerX", "PointerY");
            }
            else if (EditorInputController.Instance.RewiredPlayer.GetButton(ModifierInputAction.CameraModifier.ToString())
                && EditorInputController.Instance.RewiredPlayer.GetButton(GridInputAction.Paint.ToString()))
            {
                cameraAxis2d = m_DragCameraMultiplier * -EditorInputController.Instance.RewiredPlayer.GetAxis2D("PointerX", "PointerY");
            }
            else
            {
                cameraAxis2d = EditorInputController.Instance.RewiredPlayer.GetAxis2D("CameraX", "CameraY");
            }

            if (cameraAxis2d != Vector2.zero)
            {
                if (EditorInputController.Instance.RewiredPlayer.GetButton(ModifierInputAction.ButtonModifier.ToString()))
                {
                    cameraAxis2d *= m_CameraModifiedMovementMultiplier;
                }

                MoveCamera(cameraAxis2d);
                m_TargetCameraOrthoSize = m_Camera.orthographicSize;
            }

            float cameraZoomValue = EditorInputController.Instance.RewiredPlayer.GetAxis("ZoomCamera");
            if (cameraZoomValue != 0)
            {
                ZoomCamera(cameraZoomValue * (EditorInputController.Instance.RewiredPlayer.GetButton(ModifierInputAction.ButtonModifier.ToString()) ? m_CameraModifiedZoomMultiplier : 1.0f));
            }
        }

        private void LateUpdate()
        {
            // Each frame closes a deltaTime * 3.5 share of the gap, about 5.8% at 60 fps. Within
            // 0.001 of the target it snaps to the exact value.
            if(Mathf.Abs(m_TargetCameraOrthoSize - m_Camera.orthographicSize) > 0.001f)
            {
                m_Camera.orthographicSize = Mathf.LerpUnclamped(m_Camera.orthographicSize, m_TargetCameraOrthoSize, Time.deltaTime * m_CameraLerpSpeed);
            }
            else
            {
                m_Camera.orthographicSize = m_TargetCameraOrthoSize;
            }
        }

        private void MoveCamera(Vector2 axis)
        {
            OnMoveCamera(axis);
            OnOperateCamera();
            var velocity = m_CameraMovementFullSpeed * axis;

            // Right and forward are flattened onto the ground and normalised, so a pan never
            // changes the camera's height, whatever its pitch.
            Vector3 rightVelocity = Vector3.ProjectOnPlane(m_Camera.transform.right, Vector3.up).normalized * velocity.x;
            Vector3 forwardVelocity = Vector3.ProjectOnPlane(m_Camera.transform.forward, Vector3.up).normalized * velocity.y;
            Vector3 finalPosition = m_Camera.transform.position + forwardVelocity + rightVelocity;

            Ray r = new Ray(finalPosition, m_Camera.transform.forward);
            float distance = 0;
            m_BoundingPlane.Raycast(r, out distance);
            Vector3 rayResult = r.GetPoint(distance);
            Vector3 boundedResult = rayResult;

            if (boundedResult.x > m_BoundingMax.x)
            {
                boundedResult.x = m_BoundingMax.x;
            }
            else if (boundedResult.x < m_BoundingMin.x)
            {
                boundedResult.x = m_BoundingMin.x;
            }

            if (boundedResult.z > m_BoundingMax.z)
            {
                boundedResult.z = m_BoundingMax.z;
            }
            else if (boundedResult.z < m_BoundingMin.z)
            {
                boundedResult.z = m_BoundingMin.z;
            }

            // The clamp correction moves the camera itself, so the ground point at the view centre
            // stops on the boundary. For example, a point at x = 7 with a bound of 5 pulls the
            // camera back by 2 on x.
            Vector3 boundingOffset = boundedResult - rayResult;
            finalPosition += boundingOffset;

            m_Camera.transform.position = finalPosition;
        }

        /// <summary>
        /// Positive input shrinks the size, which zooms in. Target 8 with input 2 and the modifier
        /// held gives 8 - 4 * 1.2 = 3.2, which is clamped to 5.
        /// </summary>
        private void ZoomCamera(float zoomValue)
        {
            OnZoomCamera(zoomValue);
            OnOperateCamera();
            m_TargetCameraOrthoSize = Mathf.Clamp(m_TargetCameraOrthoSize - zoomValue * m_CameraZoomSpeed, 5.0f, m_MaxCameraOrthoSize);
        }
    }
}
