using System.Xml;

/// <summary>
/// A class to hold pickup properties.
/// </summary>
public class PickupProperties
{
	/// <summary>
	/// The ID.
	/// </summary>
	private string m_id;

	/// <summary>
	/// The model name.
	/// </summary>
	private string m_model;

	/// <summary>
	/// The visual effect ID for when the pickup spawns.
	/// </summary>
	private string m_spawnVisualEffect;

	/// <summary>
	/// The sound effect ID for when the pickup spawns.
	/// </summary>
	private string m_spawnSoundEffect;

	/// <summary>
	/// The visual effect ID for when the pickup is collected.
	/// </summary>
	private string m_collectVisualEffect;

	/// <summary>
	/// The sound effect ID for when the pickup is collected.
	/// </summary>
	private string m_collectSoundEffect;

	/// <summary>
	/// The pool size to create.
	/// </summary>
	private int m_cacheSize;

	/// <summary>
	/// The speed boost factor.
	/// </summary>
	private float m_speedBoostFactor;

	/// <summary>
	/// The buff properties.
	/// </summary>
	private BuffProperties m_buff;

	/// <summary>
	/// The attack properties.
	/// </summary>
	private AttackProperties m_attack;

	/// <summary>
	/// The slow motion parameters.
	/// </summary>
	private SlowMotionParams m_slowMotion;

	/// <summary>
	/// The camera shake parameters.
	/// </summary>
	private CameraParams m_camera;

	/// <summary>
	/// Initializes a new instance of the <see cref="PickupProperties"/> class.
	/// </summary>
	/// <param name="xml">The XML node for this Properties instance.</param>
	public PickupProperties(XmlNode xml)
	{
		// id becomes the key in PickupManager's dictionaries. A missing id defaults to an empty
		// string, and Spawn and GetProperties reject empty ids.
		m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
		m_model = XMLHelper.GetAttributeString(xml, "model", string.Empty);
		m_spawnVisualEffect = XMLHelper.GetAttributeString(xml, "spawnVisualEffect", string.Empty);
		m_spawnSoundEffect = XMLHelper.GetAttributeString(xml, "spawnSoundEffect", string.Empty);
		m_collectVisualEffect = XMLHelper.GetAttributeString(xml, "collectVisualEffect", string.Empty);
		m_collectSoundEffect = XMLHelper.GetAttributeString(xml, "collectSoundEffect", string.Empty);
		// A missing cacheSize defaults to 1, and a missing speedBoostFactor defaults to 1, a
		// neutral multiplier.
		m_cacheSize = XMLHelper.GetAttributeInt(xml, "cacheSize", 1);
		m_speedBoostFactor = XMLHelper.GetAttributeFloat(xml, "speedBoostFactor", 1);

		// Buff, Attack, SlowMotion and Camera child nodes are optional. When a node is absent, the
		// matching property stays null, so callers must check for it.
		XmlNode node = xml.SelectSingleNode("Buff");
		if (node != null)
		{
			m_buff = BuffFactory.GetProperties(node);
		}

		node = xml.SelectSingleNode("Attack");
		if (node != null)
		{
			m_attack = AttackFactory.GetProperties(node);
		}

		node = xml.SelectSingleNode("SlowMotion");
		if (node != null)
		{
			m_slowMotion = new SlowMotionParams(node);
		}

		node = xml.SelectSingleNode("Camera");
		if (node != null)
		{
			m_camera = new CameraParams(node);
		}
	}

	/// <summary>
	/// Gets the ID.
	/// </summary>
	public string id
	{
		get
		{
			return m_id;
		}
	}

	/// <summary>
	/// Gets the model name.
	/// </summary>
	public string model
	{
		get
		{
			return m_model;
		}
	}

	/// <summary>
	/// Gets the visual effect ID for when the pickup spawns.
	/// </summary>
	public string spawnVisualEffect
	{
		get
		{
			return m_spawnVisualEffect;
		}
	}

	/// <summary>
	/// Gets the sound effect ID for when the pickup spawns.
	/// </summary>
	public string spawnSoundEffect
	{
		get
		{
			return m_spawnSoundEffect;
		}
	}

	/// <summary>
	/// Gets the visual effect ID for when the pickup is collected.
	/// </summary>
	public string collectVisualEffect
	{
		get
		{
			return m_collectVisualEffect;
		}
	}

	/// <summary>
	/// Gets the sound effect ID for when the pickup is collected.
	/// </summary>
	public string collectSoundEffect
	{
		get
		{
			return m_collectSoundEffect;
		}
	}

	/// <summary>
	/// Gets the pool size to create.
	/// </summary>
	public int cacheSize
	{
		get
		{
			return m_cacheSize;
		}
	}

	/// <summary>
	/// Gets the speed boost factor.
	/// </summary>
	public float speedBoostFactor
	{
		get
		{
			return m_speedBoostFactor;
		}
	}

	/// <summary>
	/// Gets the buff properties.
	/// </summary>
	public BuffProperties buff
	{
		get
		{
			return m_buff;
		}
	}

	/// <summary>
	/// Gets the attack properties.
	/// </summary>
	public AttackProperties attack
	{
		get
		{
			return m_attack;
		}
	}

	/// <summary>
	/// Gets the slow motion parameters.
	/// </summary>
	public SlowMotionParams slowMotionParams
	{
		get
		{
			return m_slowMotion;
		}
	}

	/// <summary>
	/// Gets the camera shake parameters.
	/// </summary>
	public CameraParams cameraParams
	{
		get
		{
			return m_camera;
		}
	}
}
