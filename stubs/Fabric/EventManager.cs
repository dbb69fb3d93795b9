// Stand-in for the Fabric audio middleware (Fabric.EventManager): no audio; keeps which sound events play.
// A PlaySound (or a plain PostEvent) makes an active event with status Playing for the event name and parent object;
// StopSound ends it (every parent when none is given), Pause/Unpause change its status, SetVolume keeps the volume.
// Events whose parent object was destroyed end at the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		PostEvent,
		SetVolume,
		PauseSound,
		UnpauseSound
	}

	public enum ComponentStatus
	{
		Stopped,
		Playing,
		Paused
	}

	/// <summary>The sound component behind an active event (only its status here).</summary>
	public class AudioComponent
	{
		public ComponentStatus _componentStatus;
		public float _volume = 1f;
	}

	public class EventManager : MonoBehaviour
	{
		public class ActiveEvent
		{
			public string _eventName;
			public GameObject _parentGameObject;
			public AudioComponent _component;
			internal bool m_hasParent;
		}

		public static EventManager Instance { get; private set; }

		public List<ActiveEvent> _activeEvents = new List<ActiveEvent>();

		private Dictionary<string, float> m_volumes = new Dictionary<string, float>();

		void Awake()
		{
			Instance = this;
		}

		void Update()
		{
			_activeEvents.RemoveAll(e => e.m_hasParent && e._parentGameObject == null);
		}

		public bool PostEvent(string eventName)
		{
			return PostEvent(eventName, EventAction.PlaySound, null, null);
		}

		public bool PostEvent(string eventName, GameObject parentGameObject)
		{
			return PostEvent(eventName, EventAction.PlaySound, null, parentGameObject);
		}

		public bool PostEvent(string eventName, EventAction eventAction)
		{
			return PostEvent(eventName, eventAction, null, null);
		}

		public bool PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject)
		{
			return PostEvent(eventName, eventAction, null, parentGameObject);
		}

		public bool PostEvent(string eventName, EventAction eventAction, object parameter)
		{
			return PostEvent(eventName, eventAction, parameter, null);
		}

		public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			if (string.IsNullOrEmpty(eventName)) return false;

			switch (eventAction)
			{
				case EventAction.PlaySound:
				case EventAction.PostEvent:
					{
						ActiveEvent active = _activeEvents.Find(e => e._eventName == eventName && ReferenceEquals(e._parentGameObject, parentGameObject));
						if (active == null)
						{
							active = new ActiveEvent { _eventName = eventName, _parentGameObject = parentGameObject, m_hasParent = parentGameObject != null, _component = new AudioComponent() };
							_activeEvents.Add(active);
						}
						float volume;
						active._component._volume = m_volumes.TryGetValue(eventName, out volume) ? volume : 1f;
						active._component._componentStatus = ComponentStatus.Playing;
					}
					break;

				case EventAction.StopSound:
					foreach (ActiveEvent e in Matching(eventName, parentGameObject)) e._component._componentStatus = ComponentStatus.Stopped;
					_activeEvents.RemoveAll(e => e._component._componentStatus == ComponentStatus.Stopped);
					break;

				case EventAction.PauseSound:
					foreach (ActiveEvent e in Matching(eventName, parentGameObject))
						if (e._component._componentStatus == ComponentStatus.Playing) e._component._componentStatus = ComponentStatus.Paused;
					break;

				case EventAction.UnpauseSound:
					foreach (ActiveEvent e in Matching(eventName, parentGameObject))
						if (e._component._componentStatus == ComponentStatus.Paused) e._component._componentStatus = ComponentStatus.Playing;
					break;

				case EventAction.SetVolume:
					{
						float volume = parameter == null ? 1f : System.Convert.ToSingle(parameter, System.Globalization.CultureInfo.InvariantCulture);
						m_volumes[eventName] = volume;
						foreach (ActiveEvent e in Matching(eventName, null)) e._component._volume = volume;
					}
					break;
			}
			return true;
		}

		private List<ActiveEvent> Matching(string eventName, GameObject parentGameObject)
		{
			return _activeEvents.FindAll(e => e._eventName == eventName && (ReferenceEquals(parentGameObject, null) || ReferenceEquals(e._parentGameObject, parentGameObject)));
		}
	}
}
