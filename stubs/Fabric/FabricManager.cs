// Stand-in for the Fabric audio middleware (Fabric.FabricManager, ICustomTimer): the manager object, no audio.
using UnityEngine;

namespace Fabric
{
	/// <summary>A clock that Fabric can run its sounds on instead of Unity's time.</summary>
	public interface ICustomTimer
	{
		float Get();
	}

	/// <summary>The sound manager object; it holds the EventManager (added in Awake when the object has none).</summary>
	public class FabricManager : MonoBehaviour
	{
		public static FabricManager Instance { get; private set; }

		private ICustomTimer m_customTimer;

		void Awake()
		{
			Instance = this;
			if (GetComponent<EventManager>() == null) gameObject.AddComponent<EventManager>();
		}

		public void RegisterCustomTimer(ICustomTimer timer)
		{
			m_customTimer = timer;
		}
	}
}
