/*
 * Singleton pool of Projectile objects, grouped by their ProjectileProperties object. Shoot reuses
 * the first READY projectile for those properties or makes one through Cache. A projectile returns
 * to the pool on its own by entering READY, which deactivates it. Reset forces every pooled
 * projectile back to READY, and ClearCache destroys them all and empties the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileManager : ManagerBase
{
	private Dictionary<ProjectileProperties, List<Projectile>> m_projectiles;

	private static ProjectileManager m_instance;
	public static ProjectileManager Instance
	{
		get { return m_instance; }
	}

	public void Awake()
	{
		m_projectiles = new Dictionary<ProjectileProperties, List<Projectile>>();
		// Unlike ProgressGateManager, a later instance replaces the registered one instead of
		// destroying itself.
		m_instance = this;
	}

	public override void Init()
	{
		m_initialized = true;
	}

	public void Reset()
	{
		if( m_projectiles == null )
		{
			return;
		}

		foreach( var entry in m_projectiles )
		{
			foreach( var projectile in entry.Value )
			{
				projectile.Reset();
			}
		}
	}

	public void OnEnable()
	{

	}

	public void OnDisable()
	{

	}

	public void ClearCache()
	{
		foreach( var entry in m_projectiles )
		{
			for( int i = 0; i < entry.Value.Count; i++ )
			{
				// DestroyImmediate removes each object at once rather than at the end of the
				// frame. The slot is then nulled before the list is cleared.
				DestroyImmediate( entry.Value[i].gameObject );
				entry.Value[i] = null;
			}

			entry.Value.Clear();
		}

		m_projectiles.Clear();
	}

	public void Update()
	{
	}

	public Projectile Shoot( ProjectileProperties props, Character shooter, float damage, Vector3 pos, Vector3 velocity, Transform target = null )
	{
		if( !m_initialized || props == null )
		{
			return null;
		}

		// Search cached
		Projectile projectile = null;

		// Linear scan that takes the first ready projectile. The order of the list decides which
		// one is reused.
		if( m_projectiles.ContainsKey( props ) )
		{
			foreach( var cache in m_projectiles[ props ] )
			{
				if( cache.ready )
				{
					projectile = cache;
					break;
				}
			}
		}

		// No free projectile found - cache new
		if( projectile == null )
		{
			// With count 1 and the default max of int.MaxValue, Cache always creates a projectile
			// here once Awake has built the dictionary, so the Shoot call below gets a non-null
			// instance.
			projectile = Cache( props, 1 );
		}

		projectile.Shoot( shooter, damage, pos, velocity, target );

		return projectile;
	}

	public bool AreProjectilesActive()
	{
		if( m_projectiles == null )
		{
			return false;
		}

		foreach( var entry in m_projectiles )
		{
			foreach( var projectile in entry.Value )
			{
				if( !projectile.ready )
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Creates up to count projectiles without letting the pool for props grow past max, and
	/// returns the last one made. It returns null when none were made. For example, with three
	/// pooled, count 5 and max 4, it creates one and returns it.
	/// </summary>
	public Projectile Cache( ProjectileProperties props, int count, int max = int.MaxValue )
	{
		if( count <= 0 || props == null || m_projectiles == null )
		{
			return null;
		}

		if( !m_projectiles.ContainsKey( props ) )
		{
			m_projectiles.Add( props, new List<Projectile>() );
		}
		else if( m_projectiles[ props ] == null )
		{
			m_projectiles[ props ] = new List<Projectile>();
		}

		Projectile projectile = null;

		for( int i = 0 ; i < count ; i++ )
		{
			if( m_projectiles[ props ].Count >= max )
			{
				break;
			}

			GameObject gameObj = new GameObject();
			gameObj.transform.parent        = gameObject.transform;
			gameObj.transform.localPosition = Vector3.zero;

			projectile = gameObj.AddComponent<Projectile>();
			projectile.Init( props );
			projectile.name = props.id;

			m_projectiles[ props ].Add( projectile );

			// The GPU loader runs only for the first projectile of each properties object, since
			// the rest share its assets.
			if( m_projectiles[ props ].Count == 1 )
			{
				AssetGPULoader.Instance.Load(projectile.gameObject);
			}
		}

		return projectile;
	}

	/// <summary>
	/// Counts every pooled projectile, whether it is ready or in flight.
	/// </summary>
	public int count
	{
		get
		{
			var n = 0;

			foreach( var list in m_projectiles.Values )
			{
				n += list.Count;
			}

			return n;
		}
	}
}
