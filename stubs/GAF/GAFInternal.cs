// Stand-in for the GAF flash animation player (GAFInternal.*, GAF.Assets, GAF.Objects): the data and base types the clip uses.
using System.Collections.Generic;
using UnityEngine;

namespace GAFInternal.Core
{
	public enum GAFWrapMode
	{
		Once,
		Loop
	}

	public class GAFBaseClip : MonoBehaviour
	{
	}

	/// <summary>The clip's settings as src sets them (layers, colours, scale do nothing here).</summary>
	[System.Serializable]
	public class GAFAnimationPlayerSettings
	{
		public GAFWrapMode wrapMode = GAFWrapMode.Once;
		public float targetFPS = 30f;
		public bool ignoreTimeScale;
		public float pixelsPerUnit = 100f;
		public int spriteLayerID;
		public string spriteLayerName = "Default";
		public int spriteLayerValue;
		public Color animationColorMultiplier = new Color(1f, 1f, 1f, 1f);
		public Vector4 animationColorOffset;
		public bool hasIndividualMaterial;
		public bool cacheStates;
	}

	public class GAFBaseEvent
	{
		public enum ActionType
		{
			None,
			Stop,
			Play,
			GotoAndStop,
			GotoAndPlay,
			DispatchEvent
		}

		public GAFBaseEvent(ActionType type) { this.type = type; }

		public ActionType type { get; private set; }
	}

	public class GAFDispatchEvent : GAFBaseEvent
	{
		public GAFDispatchEvent() : base(ActionType.DispatchEvent) { }

		public int id { get; set; }

		public List<string> parameters { get; private set; } = new List<string>();
	}
}

namespace GAFInternal.Data
{
	public class GAFSequenceData
	{
		public string name { get; set; }
		public uint startFrame { get; set; }
		public uint endFrame { get; set; }
	}

	public class GAFFrameData
	{
		public List<GAFInternal.Core.GAFBaseEvent> events { get; private set; } = new List<GAFInternal.Core.GAFBaseEvent>();
	}

	public class GAFObjectData
	{
	}

	public class GAFTimelineData
	{
		public uint id { get; set; }
		public List<GAFObjectData> objects { get; private set; } = new List<GAFObjectData>();
	}
}

namespace GAFInternal.Assets
{
	/// <summary>A clip's texture set; none is loaded here.</summary>
	public class GAFTexturesResourceInternal : UnityEngine.Object
	{
	}
}

namespace GAF.Assets
{
	/// <summary>The clip's animation data: one timeline (id 0) and its sequences, "Default" first.</summary>
	public class GAFAnimationAsset
	{
		private readonly List<GAFInternal.Data.GAFTimelineData> m_timelines = new List<GAFInternal.Data.GAFTimelineData> { new GAFInternal.Data.GAFTimelineData() };

		internal readonly List<GAFInternal.Data.GAFSequenceData> sequences;

		internal GAFAnimationAsset(List<GAFInternal.Data.GAFSequenceData> sequences) { this.sequences = sequences; }

		public List<GAFInternal.Data.GAFTimelineData> getTimelines() { return m_timelines; }

		public List<GAFInternal.Data.GAFSequenceData> getSequences(int timelineID) { return new List<GAFInternal.Data.GAFSequenceData>(sequences); }
	}
}

namespace GAF.Objects
{
	/// <summary>The baked clip's objects (sprites) manager; nothing is drawn here.</summary>
	public class GAFBakedObjectsManager : MonoBehaviour
	{
	}
}
