/*
 * A pooled 2D projectile. Init builds it once from ProjectileProperties: a visual child, a
 * kinematic trigger collider and a Mover. Shoot launches it only from READY. Update then moves it
 * in a straight line or homing toward a target, while the Mover's bounce and pierce callbacks
 * count hits. When the flight ends, it either plays end or hit effects and returns to READY, which
 * deactivates it for reuse, or it switches to ATTACKING and runs its Attack until that finishes.
 * SetState does all entry work for each state and restarts the timer.
 */
using UnityEngine;

[SelectionBase]
public class Projectile : MonoBehaviour
{
	/// <summary>
	/// READY means inactive and free for reuse. ATTACKING is entered only when the properties
	/// define an attack.
	/// </summary>
	private enum State
	{
		READY,
		ACTIVE,
		ATTACKING
	}

	private State m_state;
	/// <summary>
	/// Seconds since the last SetState, compared with homingDelay and with m_lifetime.
	/// </summary>
	private float m_timer;

	private CircleCollider2D m_collider;
	private Rigidbody2D m_rigidbody;
	private Mover m_mover;

	private Character m_shooter;
	private Transform m_target;
	private float m_damage;

	private ProjectileProperties m_properties;
	private Vector3 m_launchPosition;
	private Vector3 m_launchVelocity;
	private float m_lifetime;
	/// <summary>
	/// Velocity state that Mathf.SmoothDamp carries between frames. Shoot clears it so each shot
	/// speeds up from scratch.
	/// </summary>
	private float m_homingSpeedSmoothing;
	/// <summary>
	/// Per-shot hit counters, compared with characterBounces and wallBounces in the properties.
	/// </summary>
	private int m_characterBounces;
	private int m_borderBounces;

	private GameObject m_visual;
	private TrailRenderer m_trailRenderer;
	private float m_trailTime;
	private ParticleSystem[] m_particles;

	private VisualEffect m_activeVisualEffect;

	private int m_petLayer;
	private int m_enemyLayer;
	private int m_borderLayer;

	protected Collider2D[] m_preAllocatedColliders = new Collider2D[32];

	protected Attack m_attack;

	public void Awake()
	{
		m_enemyLayer = LayerMask.NameToLayer( "Enemy" );
		m_petLayer = LayerMask.NameToLayer( "Pet" );
		m_borderLayer = LayerMask.NameToLayer( "Border" );
	}

	public void Start()
	{

	}

	public void Init( ProjectileProperties properties )
	{
		m_properties = properties;

		name = m_properties.id;

		gameObject.layer = LayerMask.NameToLayer( "Projectile" );

		// Visual
		try
		{
			m_visual = Instantiate( Utils.GetResource( m_properties.visual, true ) as GameObject ) as GameObject;
			m_visual.transform.parent        = transform;
			m_visual.transform.localPosition = Vector3.zero;
			m_visual.transform.localScale    = new Vector3( m_properties.visualScale, m_properties.visualScale, m_properties.visualScale );
		}
		catch( System.Exception )
		{
		}

		foreach( var character in gameObject.GetComponentsInChildren<GAF.Core.GAFBakedMovieClip>(true) )
		{
			// Each baked clip gets a random sprite layer value from 0 to 9998, because the integer
			// Random.Range excludes its upper bound.
			character.settings.spriteLayerValue = Random.Range(0, 9999);
		}

		// Physics
		m_collider          = gameObject.AddComponent<CircleCollider2D>();
		m_collider.radius   = m_properties.radius;
		m_collider.isTrigger   = true;

		m_rigidbody               = gameObject.AddComponent<Rigidbody2D>();
		// Kinematic with no gravity or drag, so only the Mover moves the body. Being a trigger, it
		// gets no physical collision response.
		m_rigidbody.isKinematic   = true;
		m_rigidbody.gravityScale  = 0f;
		m_rigidbody.drag          = 0f;
		m_rigidbody.angularDrag   = 0f;

		m_mover            = new Mover();
		m_mover.collider   = m_collider;
		m_mover.rigidbody  = m_rigidbody;
		m_mover.onBounceCallback = OnMoverBounce;
		m_mover.onPierceCallback = OnMoverPierce;

		// Trail
		var trails = GetComponentsInChildren<TrailRenderer>(true);

		if( trails.Length > 0 )
		{
			m_trailRenderer = trails[0];
			m_trailTime = m_trailRenderer.time;
		}

		// Particles
		m_particles = gameObject.GetComponentsInChildren<ParticleSystem>(true);

		// Combat
		VisualEffectManager.Instance.Cache( m_properties.activeVisualEffect, 1, true, 32 );
		VisualEffectManager.Instance.Cache( m_properties.hitVisualEffect,    1, true, 32 );
		VisualEffectManager.Instance.Cache( m_properties.endVisualEffect,    1, true, 32 );

		if( m_properties.attack != null )
		{
			m_attack = AttackFactory.GetAttack( m_properties.attack );

			// The attack starts with no attacker. Shoot supplies the attacker and locator for each
			// launch.
			m_attack.Init( null, m_properties.attack );
		}

		// Entering READY deactivates the GameObject, so a freshly built projectile starts hidden.
		Reset();
	}

	public void Reset()
	{
		SetState( State.READY );
	}

	public void Update()
	{
		// While the game is paused, neither the timer nor the motion advances.
		if( Time.timeScale <= 0f )
		{
			return;
		}

		m_timer += Time.deltaTime;

		switch( m_state )
		{
			case State.READY:
				{
				}
				break;

			case State.ACTIVE:
				{
					// Move
					if( m_target != null && m_target.gameObject.activeSelf )
					{
						// During homingDelay, the projectile keeps its launch direction while its
						// speed eases from the launch speed toward the launch speed times
						// homingMinSpeedFactor.
						if( m_timer < m_properties.homingDelay )
						{
							var distSample  = Easing.Apply( m_launchVelocity.magnitude, m_launchVelocity.magnitude * m_properties.homingMinSpeedFactor, m_timer, m_properties.homingDelay, EasingType.LINEAR );
							m_mover.velocity = m_launchVelocity.normalized * distSample;
						}
						else
						{
							// After the delay, speed smooths toward the launch speed times
							// homingMaxSpeedFactor over homingSpeedUpDuration. The direction turns
							// toward the target by at most homingRotationSpeed degrees per second.
							// For example, 180 degrees per second at 60 frames per second allows a
							// 3 degree turn per frame.
							var targetSpeed   = Mathf.SmoothDamp(
								                                 m_mover.velocity.magnitude,
								                                 m_launchVelocity.magnitude * m_properties.homingMaxSpeedFactor,
								                                 ref m_homingSpeedSmoothing,
								                                 m_properties.homingSpeedUpDuration,
								                                 Mathf.Infinity,
								                                 Time.deltaTime );

							// A near-zero velocity has no usable direction to rotate, so the
							// launch velocity supplies one, for example when homingMinSpeedFactor
							// is 0.
							var directional   = Mathf.Approximately( m_mover.velocity.magnitude, 0f ) ? m_launchVelocity : m_mover.velocity;

							var targetDirection    = Vector3.RotateTowards(
							                                               directional,
							                                               ( m_target.position - transform.position ).normalized,
							                                               Mathf.Deg2Rad * m_properties.homingRotationSpeed * Time.deltaTime,
							                                               0f );

							m_mover.velocity = targetDirection.normalized * targetSpeed;
						}
					}

					m_mover.Move();

					if( m_properties.rotate )
					{
						// With Vector3.forward as the view axis, the velocity becomes the up axis,
						// so the sprite's top points along its travel in the XY plane.
						transform.rotation = Quaternion.LookRotation( Vector3.forward, m_mover.velocity );
					}

					// Progress to end
					if( m_timer >= m_lifetime || ( m_target != null && !m_target.gameObject.activeSelf ) || ( m_target == null && !Arena.Instance.bounds.Contains( transform.position ) ) )
					{
						if( m_attack != null )
						{
							SetState( State.ATTACKING );
						}
						else
						{
							// Particles
							VisualEffectManager.Instance.Play( m_properties.endVisualEffect, transform.position );

							// Sounds
							Fabric.EventManager.Instance.PostEvent( m_properties.endSoundEffect, Fabric.EventAction.PlaySound, gameObject );

							SetState( State.READY );
						}
					}
				}
				break;

			case State.ATTACKING:
				{
					if( m_attack == null )
					{
						SetState( State.READY );
						return;
					}

					m_attack.Update();

					// The state stays ATTACKING, with the visual hidden, until the attack reports
					// that it is no longer executing.
					if( !m_attack.executing )
					{
						SetState( State.READY );
					}
				}
				break;
		}
	}

	public void Shoot( Character shooter, float damage, Vector3 pos, Vector3 velocity, Transform target = null )
	{
		// Shots are ignored unless the projectile is READY. ProjectileManager only passes in
		// projectiles whose ready property is true.
		if( m_state != State.READY )
		{
			return;
		}

		// Clearing z keeps motion in the 2D plane that the collider and arena bounds use.
		velocity.z = 0f;

		m_shooter = shooter;
		m_damage = damage;
		m_launchPosition = pos;
		m_launchVelocity = velocity;
		m_mover.velocity = velocity;
		m_homingSpeedSmoothing = 0f;
		m_characterBounces = 0;
		m_borderBounces = 0;

		// The float Random.Range includes both ends, so lifetimeMax itself can be drawn.
		m_lifetime = Random.Range( m_properties.lifetimeMin, m_properties.lifetimeMax );

		if( m_attack != null )
		{
			m_attack.attacker = shooter;
			m_attack.locator = transform;
		}

		// Player shots strike the Enemy layer and all other shots strike the Pet layer. A targeted
		// shot passes through opposing characters and has no border bounce. A piercing shot
		// bounces off borders and passes through characters. Any other shot bounces off both. For
		// example, a player shot with pierce gets bounceLayerMask = Border and pierceLayerMask =
		// Enemy.
		if( m_shooter.side == Character.Side.PLAYER )
		{
			if( target != null )
			{
				m_mover.bounceLayerMask = 0;
				m_mover.pierceLayerMask = ( 1 << m_enemyLayer );
			}
			else if( m_properties.pierce )
			{
				m_mover.bounceLayerMask = ( 1 << m_borderLayer );
				m_mover.pierceLayerMask = ( 1 << m_enemyLayer );
			}
			else
			{
				m_mover.bounceLayerMask = ( 1 << m_borderLayer ) | ( 1 << m_enemyLayer );
				m_mover.pierceLayerMask = 0;
			}
		}
		else
		{
			if( target != null )
			{
				m_mover.bounceLayerMask = 0;
				m_mover.pierceLayerMask = (1 << m_petLayer);
			}
			else if( m_properties.pierce )
			{
				m_mover.bounceLayerMask = ( 1 << m_borderLayer );
				m_mover.pierceLayerMask = ( 1 << m_petLayer );
			}
			else
			{
				m_mover.bounceLayerMask = ( 1 << m_borderLayer ) | ( 1 << m_petLayer );
				m_mover.pierceLayerMask = 0;
			}
		}

		m_target = target;

		SetState( State.ACTIVE );
	}

	public Character shooter
	{
		get { return m_shooter; }
	}

	public Transform target
	{
		get { return m_target; }
		// The target can change in mid-flight. Setting it to null makes the arena bounds check
		// apply, but the layer masks chosen in Shoot stay as they are.
		set { m_target = value; }
	}

	public bool ready
	{
		get { return ( m_state == State.READY ); }
	}

	private void OnMoverBounce( RaycastHit2D hitInfo, Vector3 previousVelocity )
	{
		if( hitInfo.collider != null )
		{
			HandleCollision( hitInfo );
		}
	}

	private void OnMoverPierce( RaycastHit2D hitInfo )
	{
		if( hitInfo.collider != null )
		{
			HandleCollision( hitInfo );
		}
	}

	private void HandleCollision( RaycastHit2D hitInfo )
	{
		int layer = hitInfo.collider.gameObject.layer;

		if( layer == m_enemyLayer || layer == m_petLayer )
		{
			var character = hitInfo.collider.gameObject.GetComponentInParent<Character>();

			// Direct damage is dealt only by projectiles without an attack. The homing target is
			// hit whatever its side, and any other character only if it is on the opposing side.
			if( m_target != null && character != null && character.transform == m_target && m_attack == null )
			{
				character.Hit( m_shooter, m_damage, Vector3.zero );
			}
			else if( character != null && character.side != m_shooter.side && m_attack == null )
			{
				character.Hit( m_shooter, m_damage, Vector3.zero );
			}

			// Piercing projectiles never count character hits, so only borders or the lifetime end
			// them.
			if( !m_properties.pierce )
			{
				m_characterBounces++;
			}
		}
		else if( layer == m_borderLayer )
		{
			// Only untargeted shots count border hits. Targeted shots have no bounce mask anyway.
			if( m_target == null )
			{
				m_borderBounces++;
			}
		}

		// The comparison is strictly greater than, so characterBounces 0 ends the shot on the
		// first hit and 2 ends it on the third.
		if( m_characterBounces > m_properties.characterBounces )
		{
			if( m_attack != null )
			{
				SetState( State.ATTACKING );
			}
			else
			{
				// Particles
				VisualEffectManager.Instance.Play( m_properties.hitVisualEffect, transform.position );

				// Sounds
				Fabric.EventManager.Instance.PostEvent( m_properties.hitSoundEffect, Fabric.EventAction.PlaySound, gameObject );

				SetState( State.READY );
			}

			return;
		}

		if( m_borderBounces > m_properties.wallBounces )
		{
			if( m_attack != null )
			{
				SetState( State.ATTACKING );
			}
			else
			{
				// Particles
				VisualEffectManager.Instance.Play( m_properties.hitVisualEffect, transform.position );

				// Sounds
				Fabric.EventManager.Instance.PostEvent( m_properties.hitSoundEffect, Fabric.EventAction.PlaySound, gameObject );

				SetState( State.READY );
			}

			return;
		}
	}

	private void SetState( State state )
	{
		m_state = state;
		// Every state change restarts the timer, which both homing and lifetime measure from.
		m_timer = 0f;

		switch( m_state )
		{
			case State.READY:
				{
					m_mover.velocity = Vector3.zero;

					if( m_trailRenderer != null )
					{
						m_trailRenderer.enabled = false;
						// Zeroing the trail time collapses the trail, so it doesn't streak from
						// the old spot on the next launch.
						m_trailRenderer.time = 0f;

					}

					foreach( var particle in m_particles )
					{
						particle.Stop();
						particle.Clear();
					}

					if( m_activeVisualEffect != null )
					{
						m_activeVisualEffect.Stop();
						m_activeVisualEffect = null;
					}

					Fabric.EventManager.Instance.PostEvent( m_properties.activeSoundEffect, Fabric.EventAction.StopSound, gameObject );

					// The visual transform is reset because an attack or animation may have moved
					// it, and the next shot should start centred.
					m_visual.transform.localPosition = Vector3.zero;
					m_visual.transform.localRotation = Quaternion.identity;

					gameObject.SetActive( false );
				}
				break;

			case State.ACTIVE:
				{
					transform.position = m_launchPosition;

					m_mover.velocity = Vector3.zero;
					m_mover.velocity = m_launchVelocity;

					if( m_trailRenderer != null )
					{
						m_trailRenderer.enabled = true;
						// This restores the trail length that Init recorded from the prefab.
						m_trailRenderer.time = m_trailTime;

					}

					foreach( var particle in m_particles )
					{
						particle.Play();
					}

					if( m_properties.rotate )
					{
						transform.rotation = Quaternion.LookRotation( Vector3.forward, m_mover.velocity );
					}

					// The active effect follows the projectile's transform and is stored so that
					// READY or ATTACKING can stop it.
					m_activeVisualEffect = VisualEffectManager.Instance.Play( m_properties.activeVisualEffect, transform.position, transform.rotation, Vector3.one, transform );

					Fabric.EventManager.Instance.PostEvent( m_properties.activeSoundEffect, Fabric.EventAction.PlaySound, gameObject );

					m_visual.SetActive( true );
					// The object is activated last, after position, velocity and effects are set,
					// so it never shows in a stale state.
					gameObject.SetActive( true );
				}
				break;

			case State.ATTACKING:
				{
					m_mover.velocity = Vector3.zero;

					if( m_trailRenderer != null )
					{
						m_trailRenderer.enabled = false;
						m_trailRenderer.time = 0f;

					}

					foreach( var particle in m_particles )
					{
						particle.Stop();
						particle.Clear();
					}

					if( m_activeVisualEffect != null )
					{
						m_activeVisualEffect.Stop();
						m_activeVisualEffect = null;
					}

					Fabric.EventManager.Instance.PostEvent( m_properties.activeSoundEffect, Fabric.EventAction.StopSound, gameObject );
					// Only the visual is hidden. The GameObject stays active so that Update keeps
					// driving the attack.
					m_visual.SetActive( false );

					// Every path into ATTACKING first checks that m_attack is not null, so these
					// calls have an attack to run.
					m_attack.Reset();
					m_attack.Arm();
					m_attack.Execute();
				}
				break;
		}
	}
}
