/*
 * Drives one upgrade-screen portrait through a short removal animation. After Animate is called,
 * the portrait waits for the given delay, then plays a flash effect and a sound, and eases its
 * scale from 1 down to 0.001 over 0.25 seconds. Update advances the timer in unscaled time, and
 * SetState resets that timer and does each state's entry work. Refresh puts the portrait back in
 * IDLE, which restores full scale and re-enables its button.
 */
using UnityEngine;
using Fabric;

[SelectionBase]
public class UpgradeScreenPetPortrait : MenuRosterPetPortrait
{
	private enum State
	{
		IDLE,
		ANIMATION_DELAY,
		ANIMATING,
		DONE
	}

	/// <summary>
	/// Indexed by (int)State. Only ANIMATING uses a nonzero entry, the 0.25 second shrink.
	/// </summary>
	private static readonly float[] STATE_DURATION = { 0.0f, 0.0f, 0.25f, 0.0f };

	private State m_state = State.IDLE;
	private float m_timer = 0.0f;
	private float m_animationDelayDuration;

	public static UpgradeScreenPetPortrait Create(Transform parent)
	{
		GameObject _object = (GameObject)GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject);
		_object.transform.parent = parent;
		_object.transform.localPosition = Vector3.zero;
		_object.transform.localScale = Vector3.one;

		UpgradeScreenPetPortrait petPortrait = _object.AddComponent<UpgradeScreenPetPortrait>();
		petPortrait.Init(SelectionMode.UPGRADE, DisplayElement.EVOLVE_INDICATOR);

		return petPortrait;
	}

	protected override void Update()
	{
		base.Update();

		// Unscaled time keeps the animation moving even when the game's time scale is zero.
		m_timer += Time.unscaledDeltaTime;

		switch (m_state)
		{
			case State.IDLE:
				// do nothing;
				break;

			case State.ANIMATION_DELAY:
				if (m_timer >= m_animationDelayDuration)
				{
					SetState(State.ANIMATING);
				}

				break;

			case State.ANIMATING:
				// Scale runs from 1.0 toward 0.001 as m_timer goes from 0 to 0.25. DONE then sets
				// exactly 0.001, so the final size does not depend on the last frame's timer
				// value.
				transform.localScale = Vector3.one * Easing.Apply(1.0f, 0.001f, m_timer, STATE_DURATION[(int) m_state], EasingType.IN_BACK, 1.0f);

				if (m_timer >= STATE_DURATION[(int) m_state])
				{
					SetState(State.DONE);					
				}

				break;

			case State.DONE:
				// do nothing
				break;
		}
	}

	/// <summary>
	/// A delay of 0 still passes through ANIMATION_DELAY, and the shrink starts on the next Update
	/// because m_timer &gt;= 0 holds at once.
	/// </summary>
	public void Animate(float delay)
	{
		m_animationDelayDuration = delay;

		SetState(State.ANIMATION_DELAY);
	}

	public bool animating
	{
		// An inactive portrait never counts as animating, so a page waiting on its portraits is
		// not held up by hidden ones.
		get { return gameObject.activeSelf && (m_state != State.IDLE && m_state != State.DONE); }
	}	

	protected override void Refresh()
	{	
		base.Refresh();

		SetState(State.IDLE);
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch (m_state)
		{
			case State.IDLE:				
				transform.localScale = Vector3.one;
				m_button.isEnabled = true;

				break;

			case State.ANIMATION_DELAY:				
				// The button is disabled from the start of the delay, and only IDLE turns it back
				// on.
				m_button.isEnabled = false;

				break;

			case State.ANIMATING:
				OSFManager.Instance.Play("osf-upgrade-selected-flash", transform.parent, transform.localPosition);
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/ItemDisappear", EventAction.PlaySound, gameObject);
				break;

			case State.DONE:			
				transform.localScale = Vector3.one * 0.001f;

				break;
		}
	}
}
