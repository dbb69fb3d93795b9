using UnityEngine;

/// <summary>
/// A pooled item lying in the arena until a flying pet passes through it. Collecting it gives the
/// pet its buff, a speed boost factor and its attack, then the pickup hands itself back to
/// PickupManager through the done callback. READY is pooled and hidden, ACTIVE lies in the arena.
/// </summary>
[SelectionBase]
public class Pickup : MonoBehaviour
{
	//==============================================================================
	//	Types
	//==============================================================================
	public enum Source
	{
		LEVEL,
		ENEMY
	}

	public delegate void DoneCallback(Pickup pickup);

	private enum State
	{
		READY,
		ACTIVE
	}

	//==============================================================================
	//	Constants
	//==============================================================================
	/// <summary>
	/// Radius of the collider given to a model that has none; Level looks for free spots of this
	/// radius.
	/// </summary>
	private const float DEFAULT_RADIUS = 0.5f;

	//==============================================================================
	//	Members
	//==============================================================================
	private State m_state = State.READY;
	private PickupProperties m_properties;
	private DoneCallback m_doneCallback;

	private GameObject m_visual;
	private Collider2D m_collider;
	private Attack m_attack;

	//==============================================================================
	//	API
	//==============================================================================
	public void Init(PickupProperties properties, DoneCallback doneCallback)
	{
		m_properties = properties;
		m_doneCallback = doneCallback;

		// Visual
		try
		{
			m_visual = Instantiate(Utils.GetResource(m_properties.model, true) as GameObject) as GameObject;
			m_visual.transform.parent = transform;
			m_visual.transform.localPosition = Vector3.zero;
			m_visual.transform.localScale = Vector3.one;
		}
		catch(System.Exception)
		{
		}

		// Physics: flying pets find pickups on the "Pickup" layer.
		m_collider = m_visual != null ? m_visual.GetComponentInChildren<Collider2D>() : null;
		if(m_collider == null)
		{
			CircleCollider2D circle = gameObject.AddComponent<CircleCollider2D>();
			circle.radius = DEFAULT_RADIUS;
			m_collider = circle;
		}
		m_collider.isTrigger = true;
		m_collider.gameObject.layer = LayerMask.NameToLayer("Pickup");

		VisualEffectManager.Instance.Cache(m_properties.spawnVisualEffect, 1);
		VisualEffectManager.Instance.Cache(m_properties.collectVisualEffect, 1);

		if(m_properties.attack != null)
		{
			// The attacker and locator are set when a pet collects the pickup.
			m_attack = AttackFactory.GetAttack(m_properties.attack);
			if(m_attack != null)
			{
				m_attack.Init(null, m_properties.attack);
			}
		}

		Reset();
	}

	public void Reset()
	{
		m_state = State.READY;
		if(m_visual != null)
		{
			m_visual.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the pickup where PickupManager placed it; a pickup dropped by an enemy and one placed
	/// by the level behave alike.
	/// </summary>
	public void Activate(Source source)
	{
		m_state = State.ACTIVE;
		if(m_visual != null)
		{
			m_visual.SetActive(true);
		}
		gameObject.SetActive(true);

		VisualEffectManager.Instance.Play(m_properties.spawnVisualEffect, transform.position);
		Fabric.EventManager.Instance.PostEvent(m_properties.spawnSoundEffect, Fabric.EventAction.PlaySound, gameObject);

		EventManager.RaiseOnPickupAppeared(this);
	}

	/// <summary>
	/// Called by the pet flying through it; a pickup is collected once.
	/// </summary>
	public void Collect(Pet pet)
	{
		if(m_state != State.ACTIVE || pet == null)
		{
			return;
		}

		// Buff
		if(m_properties.buff != null)
		{
			pet.AddBuff(BuffFactory.GetBuff(m_properties.buff));
		}

		// A factor of 1, the default, leaves the pet's speed as it is.
		if(m_properties.speedBoostFactor != 1f)
		{
			pet.BoostSpeed(m_properties.speedBoostFactor - 1f);
		}

		// Attack, fired from the pickup by the collecting pet
		if(m_attack != null)
		{
			m_attack.attacker = pet;
			m_attack.locator = transform;
			m_attack.Reset();
			m_attack.Arm();
			m_attack.Execute(null, transform.position);
			m_attack.Stop();
		}

		VisualEffectManager.Instance.Play(m_properties.collectVisualEffect, transform.position);
		Fabric.EventManager.Instance.PostEvent(m_properties.collectSoundEffect, Fabric.EventAction.PlaySound, gameObject);

		// Raised while the pickup is still in place, so listeners can read its position.
		EventManager.RaiseOnPickupCollected(this, pet);

		Reset();
		if(m_doneCallback != null)
		{
			m_doneCallback(this);
		}
	}

	//==============================================================================
	//	Properties
	//==============================================================================
	public string id
	{
		get { return m_properties.id; }
	}

	public BuffProperties buff
	{
		get { return m_properties.buff; }
	}

	public CameraParams cameraParams
	{
		get { return m_properties.cameraParams; }
	}

	public SlowMotionParams slowMotionParams
	{
		get { return m_properties.slowMotionParams; }
	}

	public bool ready
	{
		get { return m_state == State.READY; }
	}
}
