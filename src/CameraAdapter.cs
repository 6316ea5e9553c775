/*
 * Frames an orthographic camera around a changing list of GameObjects every frame, keeping the
 * position offset it had from OriginCenter at startup. Awake records that offset and the starting
 * world height and width of the view. Update then chooses a mode by target count. With none, it
 * snaps the camera back. With one, it follows that target at the minimal size. With two or more,
 * it sizes the view from the targets' screen-space bounding box and aims at the midpoint of their
 * world positions. Size and position ease toward their goals with frame-time lerps and never
 * overshoot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// The camera track the target which you add, use 'GetTargets' to get the target list
[RequireComponent(typeof(Camera))]
public class CameraAdapter : MonoBehaviour
{
	// fields
	[Header("Settings")]
	[SerializeField] private Vector3 OriginCenter = Vector3.zero;
	/// <summary>
	/// Smallest orthographic size allowed with two or more targets, and the exact size used with a
	/// single target.
	/// </summary>
	[SerializeField] private float m_MinimalFieldSize = 5f;
	/// <summary>
	/// Multiplier applied to the multi-target size ratio in Update.
	/// </summary>
	[SerializeField] private float m_Scaling = 0.1f;
	/// <summary>
	/// Lerp rate for the single-target size and for all position easing.
	/// </summary>
	[SerializeField] private float m_LerpSpeed = 3f;
	/// <summary>
	/// Used when the current size is larger than the goal, that is, while shrinking the view.
	/// </summary>
	[SerializeField] private float m_ZoomInSpeed = 3f;
	/// <summary>
	/// Used when the current size is below the goal, while widening the view.
	/// </summary>
	[SerializeField] private float m_ZoomOutSpeed = 3f;

	[SerializeField] private List<GameObject> m_Targets;
	/// <summary>
	/// Goal orthographic size for two or more targets; Awake seeds it with the camera's starting
	/// size.
	/// </summary>
	[SerializeField] private float m_FieldSize;
	/// <summary>
	/// Left and Top are subtracted from the minimum x and y (or z) bounds, and Right and Bottom are
	/// added to the maximum ones.
	/// </summary>
	[SerializeField] private float m_BoundingBoxPaddingLeft;
    [SerializeField] private float m_BoundingBoxPaddingRight;
    [SerializeField] private float m_BoundingBoxPaddingTop;
    [SerializeField] private float m_BoundingBoxPaddingBottom;

    [SerializeField] private Vector3 m_NewLookAtCenter = new Vector3();
	private Camera m_Camera;

	private Vector3 m_OriginCameraPosition;
	/// <summary>
	/// Camera position minus OriginCenter at Awake; it is added to every look-at point so the
	/// camera keeps its starting relative placement.
	/// </summary>
	private Vector3 m_OriginCameraOffset;
	/// <summary>
	/// World view height (twice the orthographic size) and width (height times aspect) at Awake;
	/// for example, size 5 at 16:9 gives 10 by about 17.8.
	/// </summary>
	private float m_OriginCameraHeight, m_OriginCameraWidth;

	// properties
	public float MinimalFieldSize
	{
		get { return m_MinimalFieldSize; }
		set { m_MinimalFieldSize = value; }
	}

    public float FieldSize
    {
        get { return m_FieldSize; }
        set { m_FieldSize = value; }
    }

	public float Scaling
	{
		get { return m_Scaling; }
		set { m_Scaling = value; }
	}

	public float LerpSpeed
	{
		get { return m_LerpSpeed; }
		set { m_LerpSpeed = value; }
	}

	public float ZoomInSpeed
	{
		get { return m_ZoomInSpeed; }
		set { m_ZoomInSpeed = value; }
	}

	public float ZoomOutSpeed
	{
		get { return m_ZoomOutSpeed; }
		set { m_ZoomOutSpeed = value; }
	}

	// methods
	void Awake()
    {
        m_Camera = GetComponent<Camera>();
        m_FieldSize = m_Camera.orthographicSize;

        m_OriginCameraPosition = m_Camera.transform.position;
        m_OriginCameraOffset = m_OriginCameraPosition - OriginCenter;
		m_OriginCameraHeight = 2f * m_Camera.orthographicSize;
		m_OriginCameraWidth = m_OriginCameraHeight * m_Camera.aspect;
    }

	void Update()
	{
		// if list is empty, set target to center
		if (m_Targets.Count > 0)
		{
			if (m_Targets.Count == 1)
			{
				m_NewLookAtCenter = m_Targets[0].transform.position;

				// set zoom to minimal size
				if (Mathf.Abs(m_Camera.orthographicSize - m_MinimalFieldSize) > float.Epsilon)
				{
					// A lerp with t = deltaTime * LerpSpeed closes a fixed fraction of the
					// remaining gap each frame; for example, 0.016 * 3 closes about 5%.
					float orthographicSize = Mathf.Lerp(m_Camera.orthographicSize, m_MinimalFieldSize, Time.deltaTime * LerpSpeed);
					m_Camera.orthographicSize = orthographicSize;
				}
			}
			else if (m_Targets.Count >= 2)
			{
				// The box is in screen pixels under the camera's current projection, so it shrinks
				// as the camera zooms out.
				Rect bounding = getScreenBoundingBox();
				float width = bounding.width, height = bounding.height;
				float aspect = width / height;

				// don't use the current aspect or aspect witdh
				if (m_OriginCameraWidth / m_OriginCameraHeight > aspect)
				{
					// The starting view is wider than the box, so height decides; for example,
					// minimal 5, a box 400 px tall, starting height 10 and Scaling 0.1 give 5 * 40
					// * 0.1 = 20.
					m_FieldSize = m_MinimalFieldSize * (height / m_OriginCameraHeight) * Scaling;
				}
				else
				{
					m_FieldSize = m_MinimalFieldSize * (width / m_OriginCameraWidth) * Scaling;
				}

				// can't shrink more than mini field size
				if (m_FieldSize < m_MinimalFieldSize)
				{
					// This clamp keeps the multi-target view from getting tighter than the
					// single-target view.
					m_FieldSize = m_MinimalFieldSize;
				}

				// lerp size
				if (Mathf.Abs(m_Camera.orthographicSize - m_FieldSize) > float.Epsilon)
				{
					// Shrinking the size zooms in, so the zoom-in rate applies when the current
					// size exceeds the goal.
					float speed = m_Camera.orthographicSize > m_FieldSize ? ZoomInSpeed : ZoomOutSpeed;
					float orthographicSize = Mathf.Lerp(m_Camera.orthographicSize, m_FieldSize, Time.deltaTime * speed);
					m_Camera.orthographicSize = orthographicSize;
				}

				// set to world bouding center
				m_NewLookAtCenter = getWorldBoundingBoxCenter();
			}

			// lerp position
			if ((m_NewLookAtCenter - OriginCenter).sqrMagnitude > float.Epsilon)
			{
				// The goal keeps the Awake offset, so the camera slides without rotating; this
				// block is skipped when the look-at point sits on OriginCenter, which leaves the
				// camera where it is.
				Vector3 offset = m_OriginCameraOffset + m_NewLookAtCenter;
				m_Camera.transform.position =
					Vector3.Lerp(m_Camera.transform.position, offset, Time.deltaTime * LerpSpeed);
			}
		}
		else
		{
			// With no targets, the camera jumps back to its start with no easing, and the
			// orthographic size is left as it is.
			Vector3 originPosition = m_OriginCameraOffset + OriginCenter;
			m_Camera.transform.position = originPosition;
		}
	}

	/// <summary>
	/// Copies the list, so later changes to the caller's list don't affect tracking.
	/// </summary>
	public void SetTargets(List<GameObject> targets)
	{
		m_Targets = new List<GameObject>(targets);
	}

	public void AddTargets(GameObject target)
	{
		m_Targets.Add(target);
	}

	public void RemoveTargets(GameObject target)
	{
		m_Targets.Remove(target);
	}

	/// <summary>
	/// Read-only view over the live list, so it reflects later adds and removes.
	/// </summary>
	public ReadOnlyCollection<GameObject> GetTargets()
	{
		return m_Targets.AsReadOnly();
	}

	private Rect getWorldBoundingBox()
	{
        float minX = float.PositiveInfinity, maxX = float.NegativeInfinity, minZ = float.PositiveInfinity, maxZ = float.NegativeInfinity;

        foreach (var target in m_Targets)
		{
			var position = target.transform.position;

			minX = Mathf.Min(minX, position.x);
            minZ = Mathf.Min(minZ, position.z);
            maxX = Mathf.Max(maxX, position.x);
            maxZ = Mathf.Max(maxZ, position.z);
		}

        return Rect.MinMaxRect(minX - m_BoundingBoxPaddingLeft, minZ - m_BoundingBoxPaddingTop, maxX + m_BoundingBoxPaddingRight, maxZ + m_BoundingBoxPaddingBottom);
    }

    private Rect getScreenBoundingBox()
    {
        float minX = float.PositiveInfinity, maxX = float.NegativeInfinity, minZ = float.PositiveInfinity, maxZ = float.NegativeInfinity;

        foreach (var target in m_Targets)
        {
            // Screen x and y are used; the z-named variables hold screen y.
            var screenPoint = m_Camera.WorldToScreenPoint(target.transform.position);

            minX = Mathf.Min(minX, screenPoint.x);
            minZ = Mathf.Min(minZ, screenPoint.y);
            maxX = Mathf.Max(maxX, screenPoint.x);
            maxZ = Mathf.Max(maxZ, screenPoint.y);
        }

        return Rect.MinMaxRect(minX - m_BoundingBoxPaddingLeft, minZ - m_BoundingBoxPaddingTop, maxX + m_BoundingBoxPaddingRight, maxZ + m_BoundingBoxPaddingBottom);
    }

	/// <summary>
	/// Uses the midpoint of the per-axis extremes rather than the mean; for example, x values 0, 1
	/// and 10 give a centre of 5.
	/// </summary>
	private Vector3 getWorldBoundingBoxCenter()
	{
		float minX = float.PositiveInfinity, maxX = float.NegativeInfinity, minZ = float.PositiveInfinity, maxZ = float.NegativeInfinity, minY = float.PositiveInfinity, maxY = float.NegativeInfinity;

		foreach (var target in m_Targets)
		{
			var position = target.transform.position;

			minX = Mathf.Min(minX, position.x);
			minZ = Mathf.Min(minZ, position.z);
			maxX = Mathf.Max(maxX, position.x);
			maxZ = Mathf.Max(maxZ, position.z);

			minY = Mathf.Min(minY, position.y);
			maxY = Mathf.Max(maxY, position.y);
		}

		return new Vector3((minX + maxX) / 2f, (minY + maxY) / 2f, (minZ + maxZ) / 2f);
	}
}
