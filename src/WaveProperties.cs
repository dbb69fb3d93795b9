/*
 * Holds one wave of a level: four pet slots, an ordered enemy list, a pickup list, a boss flag and
 * an index. A wave is built empty, from given parts, or by FromXML reading Pet, Enemy and Pickup
 * child nodes; ToXML writes them back inside a Wave element, pets first, then enemies, then
 * pickups. The boss flag has no setter and is worked out while reading XML from each enemy's type,
 * so EnemyManager.Instance must be ready before waves are loaded. Clone deep-copies each part
 * through its own Clone method.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

//==========================================================================================================
// Properties of a wave, read from <Wave> nodes in LEVELS/{LEVEL_ID}/WAVES.xml
//==========================================================================================================
public class WaveProperties : System.ICloneable
{
	//--------------------------------------------------------------------------------------------------------
	// public functions -------------------------------------------------------------------------------------
	public WaveProperties(XmlNode _xml)
	{
		FromXML(_xml);
	}

	public WaveProperties() 
	{
		m_enemies			= new List<WaveEnemyProperties>();
		m_pets				= new WavePetProperties[4]; // 4 pets per Wave!
		m_pickups			= new List<WavePickupProperties>();
		m_boss				= false;
		m_originalIndex		= 0;
	}

	public WaveProperties(List<WaveEnemyProperties> _enemies, WavePetProperties[] _pets, List<WavePickupProperties> _pickups, bool _boss, int _originalIndex = 0) 
	{
		m_enemies			= _enemies;
		// A null pet array is swapped for four empty slots so that ToXML and Clone can always read
		// m_pets.Length.
		m_pets				= (_pets != null) ? _pets : new WavePetProperties[4];
		m_pickups			= _pickups;
		m_boss				= _boss;
		m_originalIndex		= _originalIndex;
	}

	// Load from XML
	public void FromXML(XmlNode _xml)
	{
		// Pets
		m_pets = new WavePetProperties[4];
		foreach(XmlNode node in _xml.SelectNodes("Pet"))
		{
			WavePetProperties petDef = new WavePetProperties(node);
			// A pet goes into the slot named by its own index, so slots outside 0..3 are dropped,
			// and a later Pet node with the same index replaces an earlier one (two Pets with
			// index 1 leave only the second).
			if(petDef != null && petDef.index >= 0 && petDef.index < m_pets.Length)
			{
				m_pets[petDef.index] = petDef;
			}
		}
		// Enemies and Boss flag
		m_boss		= false;
		m_enemies	= new List< WaveEnemyProperties >();
		foreach(XmlNode node in _xml.SelectNodes("Enemy"))
		{
			WaveEnemyProperties enemyDef = new WaveEnemyProperties(node);
			// The flag becomes true once any enemy's type is not NORMAL and never goes back to
			// false; a wave with no Enemy nodes stays non-boss.
			m_boss |= EnemyManager.Instance.GetProperties(enemyDef.id).type != Enemy.Type.NORMAL;
			m_enemies.Add(enemyDef);
		}
		// Pickups
		m_pickups = new List<WavePickupProperties>();
		foreach(XmlNode node in _xml.SelectNodes("Pickup"))
		{
			WavePickupProperties pickupDef = new WavePickupProperties(node);
			m_pickups.Add(pickupDef);
		}
	}

	// Save into XML
	public void ToXML(XmlWriter _writer)
	{
		_writer.WriteWhitespace("\n\t");
		_writer.WriteStartElement("Wave");

		// Pets
		for(int idx = 0, len = m_pets.Length; idx < len ; ++idx)
		{
			// Empty slots write nothing; because FromXML places each pet by its stored index, gaps
			// come back in the same slots.
			if(m_pets[idx] != null)
			{
				m_pets[idx].ToXML(_writer);
			}
		} // Enemies
		foreach(WaveEnemyProperties enemy in m_enemies)
		{
			enemy.ToXML(_writer);
		}

		// Pickups
		foreach(WavePickupProperties pickup in m_pickups)
		{
			// Pickups with a null or empty id are left out of the saved file.
			if(!string.IsNullOrEmpty(pickup.id))
			{
				_writer.WriteWhitespace("\n\t\t");
				pickup.ToXML(_writer);
			}
		}

		// Wave end
		_writer.WriteWhitespace("\n\t");
		_writer.WriteEndElement();		
	}

	//--------------------------------------------------------------------------------------------------------
	// Public accessors -------------------------------------------------------------------------------------
	public WavePetProperties[] pets
	{
		get { return m_pets; }
		set { m_pets = value; }
	}

	public List<WaveEnemyProperties> enemies
	{
		get { return m_enemies; }
		set { m_enemies = value; }
	}
	
	public bool boss
	{
		get { return m_boss; }
	}

	public int originalIndex
	{
		get { return m_originalIndex; }
		set { m_originalIndex = value; }
	}

	public List< WavePickupProperties > pickups
	{
		get { return m_pickups; }
		set { m_pickups = value; }
	}

	public object Clone()
	{
		List<WaveEnemyProperties> eout = new List<WaveEnemyProperties>();
		foreach(WaveEnemyProperties v in m_enemies) eout.Add( v.Clone() as WaveEnemyProperties );

		WavePetProperties[] pout = new WavePetProperties[m_pets.Length];
		for(int idx = 0, len = m_pets.Length; idx < len; ++idx)
		{
			if( m_pets[idx] != null ) pout[idx] = m_pets[idx].Clone() as WavePetProperties;
		}

		List<WavePickupProperties> uout = new List<WavePickupProperties>();
		foreach(WavePickupProperties v in m_pickups) uout.Add( v.Clone() as WavePickupProperties );

		// The boss flag is copied, not worked out again, so cloning does not need EnemyManager.
		return new WaveProperties(eout, pout, uout, m_boss, m_originalIndex);
	} 

	//--------------------------------------------------------------------------------------------------------
	// Private members --------------------------------------------------------------------------------------
	private List<WaveEnemyProperties> m_enemies;
	private WavePetProperties[] m_pets;
	private bool m_boss;
	private int m_originalIndex;
	private List<WavePickupProperties> m_pickups;
}
