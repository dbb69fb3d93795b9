/// <summary>
/// Pools visual effects by definition ID. Init reads the definitions from an XML file into a
/// lookup. After that, Cache creates child GameObjects that each carry a VisualEffect, and Play
/// reuses a ready pooled effect or grows the pool. Play returns null until Init has loaded the
/// file, and also for an unknown ID. Awake publishes the instance through the static property, Stop
/// calls Stop on every pooled effect, and ClearCache destroys them all.
/// </summary>
public sealed class VisualEffectManager : ManagerBase
{
	private const string PATH = "XML/VisualEffects.xml";

	private System.Collections.Generic.Dictionary<string, VisualEffectProperties> m_properties;

	private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VisualEffect>> m_effects;

	private static VisualEffectManager m_instance;

	public static VisualEffectManager Instance
	{
		get
		{
			return m_instance;
		}
	}

	public void Awake()
	{
		m_instance = this;
	}

	public void Start()
	{
	}

	public override void Init()
	{
		System.Xml.XmlDocument xmlDoc;
		try
		{
			xmlDoc = Utils.GetXMLDocument("XML/VisualEffects.xml");
		}
		catch (System.Exception ex)
		{
			UnityEngine.Debug.LogWarning((string.Format("Failed to load visual effects definitions from '{0}' ({1})", "XML/VisualEffects.xml", ex.Message)));
			// When loading fails, the manager stays uninitialised and Play returns null for every
			// call.
			return;
		}
		m_properties = new System.Collections.Generic.Dictionary<string, VisualEffectProperties>();
		System.Xml.XmlNodeList childNodes = xmlDoc.SelectSingleNode("VisualEffects").ChildNodes;
		foreach (System.Xml.XmlNode item in childNodes)
		{
			VisualEffectProperties visualEffectProperties = new VisualEffectProperties(item);
			// The first definition with a given ID wins, and later duplicates are only logged.
			if (m_properties.ContainsKey(visualEffectProperties.id))
			{
				UnityEngine.Debug.LogWarning((string.Format("Multiple definitions found for visual effect ID '{0}'", visualEffectProperties.id)));
			}
			else
			{
				m_properties.Add(visualEffectProperties.id, visualEffectProperties);
			}
		}
		m_effects = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VisualEffect>>();
		m_initialized = true;
	}

	public void ClearCache()
	{
		foreach (System.Collections.Generic.List<VisualEffect> value in m_effects.Values)
		{
			// Each effect's GameObject is destroyed immediately rather than at the end of the
			// frame, before the lists and the dictionary are emptied.
			for (int num = value.Count - 1; num >= 0; num--)
			{
				UnityEngine.Object.DestroyImmediate(value[num].gameObject);
				value[num] = null;
			}
			value.Clear();
		}
		m_effects.Clear();
	}

	public void Stop()
	{
		if (m_initialized && m_effects != null)
		{
			foreach (System.Collections.Generic.List<VisualEffect> value in m_effects.Values)
			{
				foreach (VisualEffect item in value)
				{
					item.Stop();
				}
			}
		}
	}

	/// <summary>
	/// This stops the effect and nulls the caller's reference through ref, but the effect stays in
	/// its pool for later reuse.
	/// </summary>
	public void Clear(ref VisualEffect effect)
	{
		if (effect != null)
		{
			effect.Stop();
			effect = null;
		}
	}

	public VisualEffect Play(string id, UnityEngine.Vector3 pos, UnityEngine.Quaternion rotation = default(UnityEngine.Quaternion), UnityEngine.Vector3 scale = default(UnityEngine.Vector3), UnityEngine.Transform attach = null, VisualEffect.OnFinished callback = null, bool create = true)
	{
		if (!m_initialized || m_effects == null || string.IsNullOrEmpty(id) || !m_properties.ContainsKey(id))
		{
			return null;
		}
		VisualEffect visualEffect = null;
		// With no pool for this ID, a first effect is created. Otherwise the first ready effect in
		// the pool is taken.
		if (!m_effects.ContainsKey(id))
		{
			if (!create)
			{
				return null;
			}
			visualEffect = Cache(id, 1);
		}
		else
		{
			foreach (VisualEffect item in m_effects[id])
			{
				if (item.ready)
				{
					visualEffect = item;
					break;
				}
			}
		}
		// When every pooled effect is busy, the pool grows by one unless create is false. For
		// example, with three busy effects a fourth is added and played.
		if (visualEffect == null)
		{
			if (!create)
			{
				return null;
			}
			visualEffect = Cache(id, 1);
		}
		visualEffect.Play(pos, rotation, scale, attach, callback);
		return visualEffect;
	}

	/// <summary>
	/// This adds up to count effects but stops once the pool holds max, and returns the last one
	/// created or null. For example, count 3 with max 2 and one existing effect creates only one.
	/// </summary>
	public VisualEffect Cache(string id, int count = 1, bool loadToGPU = false, int max = int.MaxValue)
	{
		if (count <= 0 || m_properties == null || m_effects == null || string.IsNullOrEmpty(id) || !m_properties.ContainsKey(id))
		{
			return null;
		}
		if (!m_effects.ContainsKey(id))
		{
			m_effects.Add(id, new System.Collections.Generic.List<VisualEffect>());
		}
		else if (m_effects[id] == null)
		{
			m_effects[id] = new System.Collections.Generic.List<VisualEffect>();
		}
		VisualEffect result = null;
		for (int i = 0; i < count; i++)
		{
			if (m_effects[id].Count >= max)
			{
				break;
			}
			UnityEngine.GameObject gameObject = new UnityEngine.GameObject();
			gameObject.transform.parent = base.transform;
			gameObject.transform.localPosition = UnityEngine.Vector3.zero;
			VisualEffect visualEffect = gameObject.AddComponent<VisualEffect>();
			visualEffect.Init(m_properties[id].path);
			m_effects[id].Add(visualEffect);
			result = visualEffect;
			// GPU loading is requested only when the pool's first effect is created.
			if (m_effects[id].Count == 1 && loadToGPU)
			{
				AssetGPULoader.Instance.Load(visualEffect.gameObject);
			}
		}
		return result;
	}

	/// <summary>
	/// This sums the pooled effects across all IDs, whether they are busy or ready.
	/// </summary>
	public int count
	{
		get
		{
			int num = 0;
			foreach (System.Collections.Generic.List<VisualEffect> value in m_effects.Values)
			{
				num += value.Count;
			}
			return num;
		}
	}
}
