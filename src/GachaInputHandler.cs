/*
 * Turns a circular drag around a center point into a progress value from 0 to 1. Init projects the
 * center and the ring radii into screen pixels, then Reset puts the handler in IDLE. In IDLE, each
 * Update FindTouchPoint looks for a touch starting inside the ring; a hit switches to ACTIVE,
 * which records the starting angle, otherwise progress eases back toward zero. In ACTIVE,
 * UpdateGestureInput follows the same finger, or the left mouse button when no finger is tracked,
 * and progress is the angle swept from the start divided by m_maxAngle; losing the input returns
 * to IDLE. Both input checks give up while ConnectionErrorNotification is showing.
 */
using UnityEngine;

public class GachaInputHandler : MonoBehaviour
{
	// CONSTANTS
	private const float SMOOTHING_DURATION_IDLE = 0.25f;
	private const float SMOOTHING_DURATION_ACTIVE = 0.05f;
	private const float PROGRESS_THRESOLD_BOTTOM = 0.01f;
	private const float PROGRESS_THRESOLD_TOP = 0.99f;

	// STATE
	enum State
	{
		IDLE,
		ACTIVE
	}

	State m_state;

	// OWN DATA
	Vector3 m_centerPosition;
	float m_maxAngle;
	float m_minRadius;
	float m_maxRadius;

	// TOUCH DATA
	Vector3 m_touchPosition;
	int m_touchFingerID;

	// ANGLE DATA
	float m_baseInputAngle;
	float m_currentInputAngle;
	float m_progress;
	float m_progressSmoothing;
	public float ddd = 0;

	public void Init(Vector3 center, float maxAngle, float minRadius = 0.0f, float maxRadius = float.PositiveInfinity)
	{
		// Save data
		m_maxAngle = maxAngle;

		// Convert to screen coordinates
		Camera cam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		m_centerPosition = cam.WorldToScreenPoint(transform.TransformPoint(center));
		m_centerPosition.z = 0.0f;

		// Radii are measured by offsetting the center along local x and projecting both points, so
		// m_minRadius and m_maxRadius are screen-pixel distances that can be compared directly
		// with touch positions.
		Vector3 worldToScreen = cam.WorldToScreenPoint(transform.TransformPoint(center + new Vector3(minRadius, 0.0f, 0.0f)));
		worldToScreen.z = 0.0f;
		m_minRadius = (worldToScreen - m_centerPosition).magnitude;

		worldToScreen = cam.WorldToScreenPoint(transform.TransformPoint(center + new Vector3(maxRadius, 0.0f, 0.0f)));
		worldToScreen.z = 0.0f;
		// An infinite maxRadius stays infinite instead of being projected, so the ring has no
		// outer limit.
		m_maxRadius = float.IsPositiveInfinity(maxRadius) ? float.PositiveInfinity : (worldToScreen - m_centerPosition).magnitude;

		Reset();
	}

	public void Reset()
	{
		m_progress = 0.0f;
		m_progressSmoothing = 0.0f;
		SetState(State.IDLE);
	}

	public void Update()
	{
		switch(m_state)
		{
			case State.IDLE:
			{
				// Is there any touch input on the wheel?
				if(FindTouchPoint())
				{
					SetState(State.ACTIVE);
				}
				else
				{
					m_progress = Mathf.SmoothDampAngle(m_progress, 0f, ref m_progressSmoothing, SMOOTHING_DURATION_IDLE, float.PositiveInfinity, Time.unscaledDeltaTime);

					// Snaps to exactly 0 once progress is within 0.01, so the value settles
					// instead of creeping toward zero.
					if(m_progress <= PROGRESS_THRESOLD_BOTTOM)
						m_progress = 0.0f;
				}
			}break;

			case State.ACTIVE:
			{
				// Update angle
				if(UpdateGestureInput())
				{
					// Compute angle
					float angle = Mathf.Clamp(Mathf.DeltaAngle(m_currentInputAngle, m_baseInputAngle), 0f, m_maxAngle);

					// Interpolate to target value
					m_progress = Mathf.SmoothDampAngle(m_progress, angle / m_maxAngle, ref m_progressSmoothing, SMOOTHING_DURATION_ACTIVE, float.PositiveInfinity, Time.unscaledDeltaTime);

					m_progress = angle / m_maxAngle;

					// Values of 0.99 or more become exactly 1, so a full sweep reads as complete.
					if(m_progress >= PROGRESS_THRESOLD_TOP)
						m_progress = 1.0f;
				}
				else
				{
					// Release controlled wheel and return to base position!!
					SetState(State.IDLE);
				}
			}break;
		}
	}

	public bool active
	{
		get
		{
			return m_state == State.ACTIVE;
		}
	}

	public float progress
	{
		get
		{
			return m_progress;
		}
	}

	bool IsInRadius(Vector3 pos)
	{
		float sqrDist = (pos - m_centerPosition).sqrMagnitude;
		// Squared distances avoid a square root. Both bounds are exclusive, and an infinite
		// m_maxRadius squares to infinity, so any finite distance passes the outer check.
		return (sqrDist > m_minRadius * m_minRadius && sqrDist < m_maxRadius * m_maxRadius);
	}

	bool FindTouchPoint()
	{
		// Ignore altogether if the connection error notification is active, to avoid conflicts with the retry button.
		if(ConnectionErrorNotification.Instance.showing)
		{
			// Clearing the finger ID means a later UpdateGestureInput cannot keep following a
			// stale touch.
			m_touchFingerID = -1;
			m_touchPosition = Vector3.zero;
			return false;
		}

		bool validTouchFound = false;
		m_touchFingerID = -1;
		m_touchPosition = Vector3.zero;

		// Only the first touch in the Began phase is taken. If that touch lies outside the ring,
		// the method returns false even when another new touch is inside.
		for(int i = 0; i<Input.touches.Length; i++)
		{
			if(Input.touches[i].phase == TouchPhase.Began)
			{
				m_touchPosition = Input.touches[i].position;
				validTouchFound = true;

				m_touchFingerID = Input.touches[i].fingerId;
				break;
			}
		}

		if(validTouchFound)
		{
			return IsInRadius(m_touchPosition);
		}

		return false;
	}

	bool UpdateGestureInput()
	{
		// Ignore altogether if the connection error notification is active, to avoid conflicts with the retry button.
		if(ConnectionErrorNotification.Instance.showing)
		{
			return false;
		}

		m_touchPosition = Vector3.zero;
		bool noTouchFound = true;

		// touch
		if(m_touchFingerID != -1)
		{
			for(int i = 0; i<Input.touches.Length; i++)
			{
				// An Ended or Canceled phase counts as release, so UpdateGestureInput returns
				// false and Update drops back to IDLE.
				if(	Input.touches[i].fingerId == m_touchFingerID 
					&& Input.touches[i].phase != TouchPhase.Ended
					&& Input.touches[i].phase != TouchPhase.Canceled)
				{
					m_touchPosition = Input.touches[i].position;
					noTouchFound = false;
					break;
				}
			}
		}
		// emulated touch
		else
		{
			if(Input.GetMouseButton(0))
			{
				m_touchPosition = Input.mousePosition;
				noTouchFound = false;
			}
		}

		// Something wrong happened?
		if(noTouchFound)
			return false;

		// We did it!
		m_currentInputAngle = Mathf.Rad2Deg * Mathf.Atan2(m_touchPosition.y - m_centerPosition.y, m_touchPosition.x-m_centerPosition.x);
		return true;
	}

	private void SetState(State state)
	{
		m_state = state;

		switch(m_state)
		{
			case State.IDLE:
			{
			}break;

			case State.ACTIVE:
			{
				// Uses the m_touchPosition left by FindTouchPoint, so ACTIVE must be entered right
				// after a successful FindTouchPoint.
				m_baseInputAngle = Mathf.Rad2Deg * Mathf.Atan2(m_touchPosition.y - m_centerPosition.y, m_touchPosition.x-m_centerPosition.x);
			}break;
		}
	}
}
