// Stand-in for the GAF flash animation player (GAF.Core.GAFBakedMovieClip): plays sequences over time, nothing drawn.
// No baked GAF asset exists here, so a clip's sequences come from its view: standInSequences = { "name" or
// "name:frames" }, laid out one after another from frame 1, each 30 frames when no count is given, plus
// "Default" over all frames (a clip that lists none has only "Default", 30 frames). standInEvents =
// { "sequence:offset[:id[:param,param...]]" } puts a dispatch event on a frame (offset from the sequence's first
// frame, negative from its last). Frames advance in Update at settings.targetFPS (30). A clip stays stopped
// until the code plays it; at the end of its sequence a Once clip (the default wrapMode here) stops and raises
// on_stop_play, a Loop clip starts the sequence again. Triggers and dispatch events fire when their frame is reached.
using System;
using System.Collections.Generic;
using System.Globalization;
using GAF.Assets;
using GAF.Objects;
using GAFInternal.Core;
using GAFInternal.Data;
using UnityEngine;

namespace GAF.Core
{
	public interface IGAFMovieClip
	{
	}

	public class GAFBakedMovieClip : GAFBaseClip, IGAFMovieClip
	{
		private const uint DEFAULT_SEQUENCE_FRAMES = 30;

		public string[] standInSequences;
		public string[] standInEvents;
		public GAFAnimationPlayerSettings settings = new GAFAnimationPlayerSettings();

		public event Action<IGAFMovieClip> on_stop_play;

		private GAFAnimationAsset m_asset;
		private Dictionary<uint, GAFFrameData> m_frames;
		private Dictionary<uint, List<Action<GAFBaseClip>>> m_triggers = new Dictionary<uint, List<Action<GAFBaseClip>>>();
		private Dictionary<uint, List<Action<List<string>, GAFBaseClip>>> m_dispatchSubscribers = new Dictionary<uint, List<Action<List<string>, GAFBaseClip>>>();
		private GAFSequenceData m_sequence;
		private uint m_frame = 1;
		private bool m_playing;
		private bool m_enterFrame;
		private float m_time;

		void Awake()
		{
			Build();
			if (GetComponent<GAFBakedObjectsManager>() == null) gameObject.AddComponent<GAFBakedObjectsManager>();
		}

		void Update()
		{
			if (!m_playing) return;
			if (m_enterFrame)
			{
				m_enterFrame = false;
				EnterFrame(m_frame);
			}
			m_time += settings.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
			float frameTime = 1f / Mathf.Max(1f, settings.targetFPS);
			while (m_playing && m_time >= frameTime)
			{
				m_time -= frameTime;
				Advance();
			}
		}

		public GAFAnimationAsset asset { get { Build(); return m_asset; } }

		public Renderer cachedRenderer
		{
			get
			{
				Renderer r = GetComponent<Renderer>();
				return r != null ? r : gameObject.AddComponent<MeshRenderer>();
			}
		}

		public GAFSequenceData currentSequence { get { Build(); return m_sequence; } }

		public uint currentFrameNumber { get { return m_frame; } }

		/// <summary>Takes the view data and settings again; the sequence, frame and play state are kept.</summary>
		public void reload()
		{
			string current = m_sequence != null ? m_sequence.name : null;
			m_asset = null;
			Build();
			uint index = current != null ? sequenceNameToIndex(current) : uint.MaxValue;
			m_sequence = index != uint.MaxValue ? m_asset.sequences[(int)index] : m_asset.sequences[0];
			m_frame = Clamp(m_frame);
		}

		public GAFFrameData getFrame(uint frameNumber)
		{
			Build();
			GAFFrameData frame;
			return m_frames.TryGetValue(frameNumber, out frame) ? frame : new GAFFrameData();
		}

		public void subscribeToDispatchEvent(Action<List<string>, GAFBaseClip> callback, uint frameNumber)
		{
			Add(m_dispatchSubscribers, frameNumber, callback);
		}

		public void addTrigger(Action<GAFBaseClip> callback, uint frameNumber)
		{
			Add(m_triggers, frameNumber, callback);
		}

		public uint sequenceNameToIndex(string name)
		{
			Build();
			int index = m_asset.sequences.FindIndex(s => s.name == name);
			return index < 0 ? uint.MaxValue : (uint)index;
		}

		public void setSequence(string name, bool playImmediately)
		{
			uint index = sequenceNameToIndex(name);
			if (index == uint.MaxValue) return;
			m_sequence = m_asset.sequences[(int)index];
			m_frame = m_sequence.startFrame;
			m_time = 0f;
			m_playing = playImmediately;
			m_enterFrame = playImmediately;
		}

		public void gotoAndPlay(uint frameNumber)
		{
			Build();
			m_frame = Clamp(frameNumber);
			m_time = 0f;
			m_playing = true;
			m_enterFrame = true;
		}

		public void gotoAndStop(uint frameNumber)
		{
			Build();
			m_frame = Clamp(frameNumber);
			m_playing = false;
		}

		public void pause()
		{
			m_playing = false;
		}

		public void stop()
		{
			Build();
			m_playing = false;
			m_frame = m_sequence.startFrame;
			m_time = 0f;
		}

		public bool isPlaying() { return m_playing; }

		public GAFWrapMode getAnimationWrapMode() { return settings.wrapMode; }

		/// <summary>Seconds the current sequence lasts.</summary>
		public float duration()
		{
			Build();
			return (m_sequence.endFrame - m_sequence.startFrame + 1) / Mathf.Max(1f, settings.targetFPS);
		}

		//=====================================================================
		// Playing
		//=====================================================================

		private void Advance()
		{
			if (m_frame < m_sequence.endFrame)
			{
				EnterFrame(++m_frame);
			}
			else if (settings.wrapMode == GAFWrapMode.Loop)
			{
				m_frame = m_sequence.startFrame;
				EnterFrame(m_frame);
			}
			else
			{
				m_playing = false;
				m_time = 0f;
				if (on_stop_play != null) on_stop_play(this);
			}
		}

		private void EnterFrame(uint frameNumber)
		{
			List<Action<GAFBaseClip>> triggers;
			if (m_triggers.TryGetValue(frameNumber, out triggers))
				foreach (Action<GAFBaseClip> trigger in triggers.ToArray()) trigger(this);

			List<Action<List<string>, GAFBaseClip>> subscribers;
			if (m_dispatchSubscribers.TryGetValue(frameNumber, out subscribers))
			{
				List<string> parameters = new List<string>();
				foreach (GAFBaseEvent ev in getFrame(frameNumber).events)
					if (ev is GAFDispatchEvent) parameters.AddRange(((GAFDispatchEvent)ev).parameters);
				foreach (Action<List<string>, GAFBaseClip> subscriber in subscribers.ToArray()) subscriber(new List<string>(parameters), this);
			}
		}

		private uint Clamp(uint frameNumber)
		{
			return Math.Min(Math.Max(frameNumber, m_sequence.startFrame), m_sequence.endFrame);
		}

		private static void Add<T>(Dictionary<uint, List<T>> map, uint frameNumber, T callback)
		{
			List<T> list;
			if (!map.TryGetValue(frameNumber, out list)) map[frameNumber] = list = new List<T>();
			list.Add(callback);
		}

		//=====================================================================
		// Data from the view
		//=====================================================================

		private void Build()
		{
			if (m_asset != null) return;

			List<GAFSequenceData> sequences = new List<GAFSequenceData>();
			uint next = 1;
			foreach (string entry in standInSequences ?? new string[0])
			{
				if (string.IsNullOrEmpty(entry)) continue;
				string[] parts = entry.Split(':');
				uint frames = parts.Length > 1 ? uint.Parse(parts[1], CultureInfo.InvariantCulture) : DEFAULT_SEQUENCE_FRAMES;
				sequences.Add(new GAFSequenceData { name = parts[0].Trim(), startFrame = next, endFrame = next + Math.Max(frames, 1u) - 1 });
				next += Math.Max(frames, 1u);
			}
			uint total = sequences.Count > 0 ? next - 1 : DEFAULT_SEQUENCE_FRAMES;
			sequences.Insert(0, new GAFSequenceData { name = "Default", startFrame = 1, endFrame = total });

			m_frames = new Dictionary<uint, GAFFrameData>();
			foreach (string entry in standInEvents ?? new string[0])
			{
				if (string.IsNullOrEmpty(entry)) continue;
				string[] parts = entry.Split(':');
				GAFSequenceData sequence = sequences.Find(s => s.name == parts[0].Trim());
				if (sequence == null) continue;
				int offset = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
				long at = offset >= 0 ? sequence.startFrame + offset : sequence.endFrame + 1 + offset;
				uint frameNumber = (uint)Math.Min(Math.Max(at, sequence.startFrame), sequence.endFrame);
				GAFDispatchEvent ev = new GAFDispatchEvent { id = parts.Length > 2 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : 0 };
				if (parts.Length > 3) ev.parameters.AddRange(parts[3].Split(','));
				GAFFrameData frame;
				if (!m_frames.TryGetValue(frameNumber, out frame)) m_frames[frameNumber] = frame = new GAFFrameData();
				frame.events.Add(ev);
			}

			m_asset = new GAFAnimationAsset(sequences);
			if (m_sequence == null) m_sequence = sequences[0];
		}
	}
}
