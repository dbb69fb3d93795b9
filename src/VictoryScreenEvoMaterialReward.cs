/*
 * Animates one evolution-material icon on the victory screen. It slides in from the right to a
 * resting place and later slides out to the left. Enter and Skip work out the resting x from the
 * reward's index, so that totalElements rewards sit centred on zero. Update eases the position
 * each frame using an unscaled timer, while SetState handles activation and sounds on each change.
 * Entering HIDDEN deactivates the GameObject, which also stops its Update calls until another
 * state reactivates it.
 */
using Fabric;
using UnityEngine;

[SelectionBase]
public class VictoryScreenEvoMaterialReward : MonoBehaviour
{
	private enum State
	{
		HIDDEN,
		ENTERING_DELAY,
		ENTERING,
		IDLE,
		EXITING
	}	

	private static readonly Vector3 IDLE_POSITION = new Vector3(0.0f, -40.0f, 0.0f);
	private static readonly Vector3 INITIAL_POSITION_OFFSET = new Vector3(1000.0f, 0.0f, 0.0f);
	private static readonly Vector3 FINAL_POSITION_OFFSET = new Vector3(-1000.0f, 0.0f, 0.0f);
	/// <summary>
	/// Indexed by (int)State. ENTERING lasts DELAY_DURATION (0.35 seconds) and EXITING lasts 0.25
	/// seconds; the other states are not timed by this table.
	/// </summary>
	private static readonly float[] STATE_DURATION = { 0.0f, 0.0f, DELAY_DURATION, 0.0f, 0.25f };

	private const float REWARDS_SPACING = 300.0f;
	private const float DELAY_DURATION = 0.35f;
	private const string ENTER_SOUND_EFFECT = "Sound/Menus/GenericAppear";
	private const string EXIT_SOUND_EFFECT = "Sound/Menus/GenericDisappear";
	private const string PREFAB_PATH = "Prefabs/UI/General/VictoryScreenEvoMaterialReward";

	private State m_state = State.HIDDEN;
	private float m_timer = 0.0f;
	private UISprite m_evoMaterialIcon;
	private float m_enteringDelayDuration;
	private Vector3 m_initialPosition;
	private Vector3 m_idlePosition;
	private Vector3 m_finalPosition;

	public static VictoryScreenEvoMaterialReward Create(Transform parent)
	{
		GameObject _object = (GameObject)GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject);
		_object.transform.parent = parent;
		_object.transform.localPosition = Vector3.zero;
		_object.transform.localScale = Vector3.one;

		VictoryScreenEvoMaterialReward reward = _object.AddComponent<VictoryScreenEvoMaterialReward>();
		reward.Init();

		return reward;
	}

	public void Show(string id)
	{
			EvolutionMaterialProperties evoMaterial = EvolutionMaterialManager.Instance.GetProperties(id);
			// For an id with no properties, the icon is left untouched, keeping its previous
			// sprite and visibility.
			if(evoMaterial != null)
			{
				m_evoMaterialIcon.gameObject.SetActive(true); //If we are going to show it, make it visible.
				m_evoMaterialIcon.spriteName = evoMaterial.menuImage;
			}
	}

	public void Hide()
	{
		SetState(State.HIDDEN);
	}

	public void Enter(int index, int totalElements)
	{
		// With 3 rewards, totalWidth is 600, so indices 0, 1 and 2 rest at x -300, 0 and 300. A
		// single reward rests at x 0.
		float totalWidth = (totalElements - 1) * REWARDS_SPACING;

		m_idlePosition = IDLE_POSITION;
		m_idlePosition.x = (index * REWARDS_SPACING) - (totalWidth / 2.0f);
		// Entry starts 1000 units to the right of the resting place, and exit ends 1000 units to
		// its left.
		m_initialPosition = m_idlePosition + INITIAL_POSITION_OFFSET;
		m_finalPosition = m_idlePosition + FINAL_POSITION_OFFSET;
		// Entries are staggered by index: reward 2 waits 0.7 seconds before sliding in.
		m_enteringDelayDuration = index * DELAY_DURATION;

		SetState(State.ENTERING_DELAY);
	}

	public void Exit()
	{
		SetState(State.EXITING);
	}

	public void Skip(int index, int totalElements)
	{
		float totalWidth = (totalElements - 1) * REWARDS_SPACING;

		m_idlePosition = IDLE_POSITION;
		m_idlePosition.x = (index * REWARDS_SPACING) - (totalWidth / 2.0f);
		m_initialPosition = m_idlePosition + INITIAL_POSITION_OFFSET;
		m_finalPosition = m_idlePosition + FINAL_POSITION_OFFSET;

		// Skip jumps to the end of the current motion. Anything not yet at rest goes to IDLE at
		// its resting place, which includes a HIDDEN reward, so Skip makes it visible. An exiting
		// reward goes to HIDDEN, and one already IDLE is left as it is.
		switch (m_state)
		{
			case State.HIDDEN:
			case State.ENTERING_DELAY:
			case State.ENTERING:
				SetState(State.IDLE);
				break;

			case State.EXITING:
				SetState(State.HIDDEN);
				break;
		}
	}	

	public bool animating
	{
		// HIDDEN and IDLE are at rest, so only the delay and the two slides count as animating.
		get { return m_state == State.ENTERING_DELAY || m_state == State.ENTERING || m_state == State.EXITING; }
	}

	private void Init()
	{
		Utils.BindComponent<UISprite>(ref m_evoMaterialIcon, "EvoMaterialIcon", transform);		
	}

	private void Update()
	{
		m_timer += Time.unscaledDeltaTime;

		switch (m_state)
		{
			case State.HIDDEN:
			// do nothing
				break;

			case State.ENTERING_DELAY:
				if (m_timer >= m_enteringDelayDuration)
				{
					SetState(State.ENTERING);
				}

				break;

			case State.ENTERING:
				// Eases out from the start position to the resting one; once m_timer reaches 0.35,
				// IDLE sets the exact resting position.
				transform.localPosition = Easing.Apply(m_initialPosition, m_idlePosition, m_timer, STATE_DURATION[(int) m_state], EasingType.OUT_CUBIC, 1.0f);

				if (m_timer >= STATE_DURATION[(int) m_state])
				{
					SetState(State.IDLE);
				}

				break;

			case State.IDLE:
				// do nothing
				break;

			case State.EXITING:
				transform.localPosition = Easing.Apply(m_idlePosition, m_finalPosition, m_timer, STATE_DURATION[(int) m_state], EasingType.IN_CUBIC, 1.0f);

				if (m_timer >= STATE_DURATION[(int) m_state])
				{
					SetState(State.HIDDEN);
				}

				break;
		}
	}

	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch (m_state)
		{
			case State.HIDDEN:
				gameObject.SetActive(false);
				break;

			case State.ENTERING_DELAY:
				// The reward is moved off to the right before being activated, so it never appears
				// at its old position.
				transform.localPosition = m_initialPosition;
				gameObject.SetActive(true);
				break;

			case State.ENTERING:
				Fabric.EventManager.Instance.PostEvent(ENTER_SOUND_EFFECT, EventAction.PlaySound, gameObject);
				break;

			case State.IDLE:
				// IDLE both places and activates the reward, which is how Skip makes it show up
				// instantly.
				transform.localPosition = m_idlePosition;
				gameObject.SetActive(true);
				break;

			case State.EXITING:
				Fabric.EventManager.Instance.PostEvent(EXIT_SOUND_EFFECT, EventAction.PlaySound, gameObject);
				break;
		}
	}
}
