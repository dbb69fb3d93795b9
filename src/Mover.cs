using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a circle collider along its velocity with circle casts, frame by frame: it reflects the
/// velocity off colliders on the bounce layers and reports colliders on the pierce layers it passes
/// through. The casts follow AimingArrow's prediction: the mover's own collider and hits at
/// fraction 0 (overlaps at the cast origin) are skipped, the first remaining hit in cast order is
/// used, and after a bounce the next cast starts from that hit's centroid.
/// </summary>
public class Mover
{
	//==============================================================================
	//	Types
	//==============================================================================
	public delegate void BounceCallback(RaycastHit2D hitInfo, Vector3 previousVelocity);
	public delegate void PierceCallback(RaycastHit2D hitInfo);

	//==============================================================================
	//	Constants
	//==============================================================================
	/// <summary>
	/// Bounces handled in one Move at most, so a circle wedged in a corner cannot loop forever.
	/// </summary>
	private const int MAX_BOUNCES_PER_MOVE = 8;

	//==============================================================================
	//	Members
	//==============================================================================
	private CircleCollider2D m_collider;
	private Rigidbody2D m_rigidbody;
	private Vector3 m_velocity = Vector3.zero;
	private float m_timeScale = 1f;
	private int m_bounceLayerMask;
	private int m_pierceLayerMask;

	private RaycastHit2D[] m_hits = new RaycastHit2D[32];
	/// <summary>
	/// Colliders pierced in this Move and the previous one; a collider touched exactly at the end of
	/// one frame is not reported again at the start of the next.
	/// </summary>
	private HashSet<Collider2D> m_pierced = new HashSet<Collider2D>();
	private HashSet<Collider2D> m_lastPierced = new HashSet<Collider2D>();

	public BounceCallback onBounceCallback;
	public PierceCallback onPierceCallback;

	//==============================================================================
	//	API
	//==============================================================================
	public Mover()
	{
	}

	/// <summary>
	/// Travels velocity × Time.deltaTime × timeScale this frame, bouncing and piercing on the way.
	/// </summary>
	public void Move()
	{
		if(m_collider == null)
		{
			return;
		}

		HashSet<Collider2D> swap = m_lastPierced;
		m_lastPierced = m_pierced;
		m_pierced = swap;
		m_pierced.Clear();

		float distance = m_velocity.magnitude * Time.deltaTime * m_timeScale;
		int bounces = 0;
		while(distance > 0f && bounces < MAX_BOUNCES_PER_MOVE)
		{
			Vector3 origin = center;
			Vector3 direction = m_velocity.normalized;
			int numHits = Physics2D.CircleCastNonAlloc(origin, radius, direction, m_hits, distance, m_bounceLayerMask | m_pierceLayerMask);

			bool bounced = false;
			for(int i = 0; i < numHits; ++i)
			{
				RaycastHit2D hit = m_hits[i];
				if(hit.collider == null || hit.collider == m_collider || hit.fraction <= 0)
				{
					continue;
				}

				int layerBit = 1 << hit.collider.gameObject.layer;
				if((m_pierceLayerMask & layerBit) != 0)
				{
					// Pierced colliders leave the path unchanged.
					if(!m_pierced.Contains(hit.collider) && !m_lastPierced.Contains(hit.collider))
					{
						m_pierced.Add(hit.collider);
						if(onPierceCallback != null)
						{
							onPierceCallback(hit);
						}
					}
					else
					{
						m_pierced.Add(hit.collider);
					}
					continue;
				}

				// Bounce: move the circle to where it touches, then reflect the velocity on the
				// hit normal for the rest of the distance.
				Vector3 centroid = new Vector3(hit.centroid.x, hit.centroid.y, origin.z);
				Translate(centroid - origin);
				distance -= (centroid - origin).magnitude;

				Vector3 previousVelocity = m_velocity;
				m_velocity = Vector3.Reflect(m_velocity, hit.normal);
				m_velocity.z = 0f;
				++bounces;
				bounced = true;

				if(onBounceCallback != null)
				{
					onBounceCallback(hit, previousVelocity);
				}
				break;
			}

			if(!bounced)
			{
				Translate(direction * distance);
				distance = 0f;
			}
		}
	}

	//==============================================================================
	//	Properties
	//==============================================================================
	public CircleCollider2D collider
	{
		get { return m_collider; }
		set { m_collider = value; }
	}

	public Rigidbody2D rigidbody
	{
		get { return m_rigidbody; }
		set { m_rigidbody = value; }
	}

	public Vector3 velocity
	{
		get { return m_velocity; }
		set { m_velocity = value; }
	}

	/// <summary>
	/// Scales only this mover's time; SlowMotionManager slows a single pet through it.
	/// </summary>
	public float timeScale
	{
		get { return m_timeScale; }
		set { m_timeScale = value; }
	}

	public int bounceLayerMask
	{
		get { return m_bounceLayerMask; }
		set { m_bounceLayerMask = value; }
	}

	public int pierceLayerMask
	{
		get { return m_pierceLayerMask; }
		set { m_pierceLayerMask = value; }
	}

	/// <summary>
	/// World centre of the collider, where every cast starts.
	/// </summary>
	public Vector3 center
	{
		get { return m_collider.bounds.center; }
	}

	/// <summary>
	/// World radius of the collider (its bounds are a square around the circle).
	/// </summary>
	public float radius
	{
		get { return m_collider.bounds.extents.x; }
	}

	//==============================================================================
	//	Private
	//==============================================================================
	/// <summary>
	/// Moves the rigidbody's object, or the collider's when there is no rigidbody.
	/// </summary>
	private void Translate(Vector3 delta)
	{
		Transform moved = m_rigidbody != null ? m_rigidbody.transform : m_collider.transform;
		moved.position = moved.position + delta;
	}
}
