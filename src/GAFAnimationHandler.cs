/*
 * Drives named sequences of a baked GAF movie clip found under a root transform. Create
 * instantiates a prefab, resets its transform, adds this component and calls Init. Init finds the
 * clip, hooks its stop event and, when a trigger callback is given, scans the sequences' frames
 * for dispatch events. Play and ShowFrame clear the queue and switch sequence at once, while
 * PlayQueued only queues. Each time the clip stops, OnMovieClipSequenceEnded reports the finished
 * sequence and starts the next queued entry. Most members do nothing or return false if Init found
 * no clip.
 */
using System;
using System.Collections.Generic;
using GAF.Core;
using GAFInternal.Core;
using GAFInternal.Data;
using UnityEngine;

public class GAFAnimationHandler : MonoBehaviour
{
	//==============================================================================
	//	Types
	//==============================================================================
	public delegate void SequenceOverCallback(GAFAnimationHandler handler, string id);
	/// <summary>
	/// param carries the dispatch event's parameters, or null when the trigger was added through
	/// AddTrigger.
	/// </summary>
	public delegate void SequenceTriggerFiredCallback(GAFAnimationHandler handler, string id, uint frame, List<string> param);

	//==============================================================================
	//	Instance Data
	//==============================================================================
	private GAFBakedMovieClip				m_movieClip;
	/// <summary>
	/// Holds pairs of sequence name and randomize flag, and one pair is consumed per clip stop.
	/// </summary>
	private Queue<KeyValuePair<string,bool>>m_queue;
	/// <summary>
	/// Maps each sequence name to its inclusive start and end frames. Only InitTriggers fills it,
	/// and ShowFrame indexes it without a check, so ShowFrame needs a trigger callback at Init and
	/// a known id.
	/// </summary>
	private Dictionary<string,KeyValuePair<uint,uint>> m_sequences;
	/// <summary>
	/// Maps each sequence name to the dispatch event ids found in its frames.
	/// </summary>
	private Dictionary<string,HashSet<int>>	m_triggers;

	private SequenceOverCallback			m_sequenceOverCallback;
	private SequenceTriggerFiredCallback	m_sequenceTriggerFiredCallback;

	//==============================================================================
	//	Methods
	//==============================================================================
	public static GAFAnimationHandler Create(string prefabPath, Transform parent = null, SequenceOverCallback sequenceOverCallback = null, SequenceTriggerFiredCallback sequenceTriggerFiredCallback = null, string layerName = null, int layerValue = 0)
	{
		GameObject obj = UnityEngine.Object.Instantiate(Utils.GetResource(prefabPath, true) as GameObject) as GameObject;
		obj.transform.parent = parent;
		obj.transform.localPosition = UnityEngine.Vector3.zero;
		obj.transform.localScale = UnityEngine.Vector3.one;
		obj.transform.localRotation = UnityEngine.Quaternion.identity;

		GAFAnimationHandler handler = obj.AddComponent<GAFAnimationHandler>();
		// The handler's own transform is the search root for the clip.
		handler.Init(handler.transform, sequenceOverCallback, sequenceTriggerFiredCallback);

		// The layer settings are applied only when a layer name is given.
		if (!String.IsNullOrEmpty(layerName))
		{
			handler.movieClip.settings.spriteLayerName = layerName;
			handler.movieClip.settings.spriteLayerValue = layerValue;
		}
		return handler;
	}

	public void Init(Transform root = null, SequenceOverCallback sequenceOverCallback = null, SequenceTriggerFiredCallback sequenceTriggerFiredCallback = null)
	{
		m_queue = new Queue<KeyValuePair<string,bool>>();
		m_sequenceOverCallback = sequenceOverCallback;
		m_sequenceTriggerFiredCallback = sequenceTriggerFiredCallback;

		if (root == null) root = transform;
		try
		{
			// Passing true also searches inactive children. Any exception is swallowed and leaves
			// m_movieClip null.
			m_movieClip = root.GetComponentInChildren<GAFBakedMovieClip>(true);
		}
		catch (Exception){}

		if (m_movieClip == null)
		{
			return;
		}

		m_movieClip.on_stop_play += OnMovieClipSequenceEnded;

		// Trigger ids and sequence ranges are built only when a trigger callback exists.
		if (m_sequenceTriggerFiredCallback != null) InitTriggers();
	}

	private void InitTriggers()
	{
		m_triggers = new Dictionary<string, HashSet<int>>();
		m_sequences = new Dictionary<string, KeyValuePair<uint,uint>>();
		// Only the sequences of the first timeline are read.
		List<GAFSequenceData> list = m_movieClip.asset.getSequences((int)m_movieClip.asset.getTimelines()[0].id);
		for (int i = 0; i < list.Count; i++)
		{
			GAFSequenceData seq = list[i];
			// "Default" is skipped unless it is the only sequence.
			if (seq.name == "Default" && list.Count > 1)
			{
				continue;
			}
			m_sequences[seq.name] = new KeyValuePair<uint, uint>(seq.startFrame, seq.endFrame);
			for (uint j = seq.startFrame; j <= seq.endFrame; j++)
			{
				GAFFrameData frame = m_movieClip.getFrame(j);
				
				for (int k = 0; k < frame.events.Count; k++)
				{
					GAFBaseEvent ev = frame.events[k];
					if (ev != null && ev.type == GAFBaseEvent.ActionType.DispatchEvent)
					{
						GAFDispatchEvent dispatchEvent = (GAFDispatchEvent)ev;
						// Registers the handler on frame j, so the trigger callback fires when
						// playback reaches that frame.
						if (dispatchEvent != null) m_movieClip.subscribeToDispatchEvent(OnMovieClipSequenceTriggerFired, j);

						if (!m_triggers.ContainsKey(seq.name)) m_triggers.Add(seq.name, new HashSet<int>());
						m_triggers[seq.name].Add(dispatchEvent.id);
					}
				}
			}
		}
	}
	
	public void Play(string id, bool randomize = false)
	{
		if (m_movieClip == null || m_queue == null || String.IsNullOrEmpty(id))
		{
			return;
		}
		// Switching sequence directly discards anything queued by PlayQueued.
		m_queue.Clear();
		m_movieClip.setSequence(id, true);

		if (m_movieClip.currentSequence != null)
		{
			// randomize starts playback from a random frame inside the sequence's range.
			if (randomize) m_movieClip.gotoAndPlay((uint)UnityEngine.Random.Range(m_movieClip.currentSequence.startFrame, m_movieClip.currentSequence.endFrame));
			// A sequence named "move" whose start and end frames are equal is paused after it
			// starts.
			if (m_movieClip.currentSequence.name == "move" && (m_movieClip.currentSequence.endFrame - m_movieClip.currentSequence.startFrame) == 0) m_movieClip.pause();
		}
	}

	public void PlayQueued(string id, bool randomize = false)
	{
		if (m_movieClip == null || m_queue == null || String.IsNullOrEmpty(id))
		{
			return;
		}
		// This only queues; playback changes on the clip's next stop event.
		m_queue.Enqueue(new KeyValuePair<string, bool>(id, randomize));
	}

	public void Stop()
	{
		if (m_movieClip != null) m_movieClip.stop();
	}

	public void ShowFrame(string id, float progress)
	{
		if (m_movieClip == null || m_queue == null || String.IsNullOrEmpty(id))
		{
			return;
		}
		m_queue.Clear();
		m_movieClip.setSequence(id, false);
		uint startFrame = m_sequences[id].Key;
		uint endFrame = m_sequences[id].Value;
		// progress maps linearly onto the range and is not clamped. Example: frames 10..20 with
		// progress 0.55 give floor(15.5) = 15.
		m_movieClip.gotoAndStop((uint)Mathf.FloorToInt(startFrame + progress * (endFrame - startFrame)));
	}

	public void AddTrigger(string sequenceID, int frameOffset = 0)
	{
		if (m_movieClip == null || m_sequenceTriggerFiredCallback == null || m_sequences == null || !m_sequences.ContainsKey(sequenceID))
		{
			return;
		}

		uint temp = 0;
		// A negative offset targets the last frame. Otherwise start + offset is clamped to the end
		// frame, so start 10, end 20 and offset 15 give 20.
		if (frameOffset < 0)
		{
			temp = m_sequences[sequenceID].Value;
		}
		else
		{
			temp = m_sequences[sequenceID].Key + ((uint) frameOffset);
			if(temp > m_sequences[sequenceID].Value) temp = m_sequences[sequenceID].Value;
		}
		m_movieClip.addTrigger(OnCustomTriggerFired, temp);
	}

	public bool HasSequence(string id)
	{
		// A result below UInt32.MaxValue counts as a found sequence.
		return m_movieClip != null && m_movieClip.sequenceNameToIndex(id) < UInt32.MaxValue;
	}
	
	public bool HasTrigger(string sequenceID)
	{
		return m_movieClip != null && m_triggers != null && m_triggers.ContainsKey(sequenceID);
	}

	public bool HasTrigger(string sequenceID, int triggerID)
	{
		return m_movieClip != null && m_triggers != null && m_triggers.ContainsKey(sequenceID) && m_triggers[sequenceID].Contains(triggerID);
	}

	public void UpdateVisualDepth(int sortingOrder)
	{
		if (m_movieClip.cachedRenderer != null)
		{
			m_movieClip.cachedRenderer.sortingOrder = sortingOrder;
			// Copies the new order into the settings so they match the renderer.
			m_movieClip.settings.spriteLayerValue = m_movieClip.cachedRenderer.sortingOrder;
		}
	}

	public int GetMaxObjects()
	{
		int retVal = 0;
		List<GAFTimelineData> timelines = m_movieClip.asset.getTimelines();
		foreach (var timeline in timelines)
		{
			// Returns the largest object count of any single timeline.
			retVal = Mathf.Max(retVal, timeline.objects.Count);
		}
		return retVal;
	}

	//==============================================================================
	//	Event Handlers
	//==============================================================================
	private void OnMovieClipSequenceEnded(IGAFMovieClip obj)
	{
		//old handler
		if (m_sequenceOverCallback != null)
		{
			// Reports the sequence that just stopped, before a queued entry changes
			// currentSequence.
			m_sequenceOverCallback(this, m_movieClip.currentSequence.name);
		}

		//new handler
		if (m_queue != null && m_queue.Count > 0)
		{
			// One entry is taken per stop, so queued sequences play one after another.
			var pair = m_queue.Dequeue();
			m_movieClip.setSequence(pair.Key, true);
			// Unlike Play, the "move" pause check runs here only when randomize is set.
			if (pair.Value && m_movieClip.currentSequence != null)
			{
				m_movieClip.gotoAndPlay((uint)UnityEngine.Random.Range(m_movieClip.currentSequence.startFrame, m_movieClip.currentSequence.endFrame));
				if (m_movieClip.currentSequence.name == "move" && (m_movieClip.currentSequence.endFrame - m_movieClip.currentSequence.startFrame) == 0) m_movieClip.pause();
			}
		}
	}

	private void OnMovieClipSequenceTriggerFired(List<string> parameters, GAFBaseClip clip)
	{
		if (m_sequenceTriggerFiredCallback != null)
		{
			m_sequenceTriggerFiredCallback(this, m_movieClip.currentSequence.name, m_movieClip.currentFrameNumber, parameters);
		}
	}

	private void OnCustomTriggerFired(GAFBaseClip obj)
	{
		if (m_sequenceTriggerFiredCallback != null && m_movieClip != null && m_movieClip.currentSequence != null)
		{
			m_sequenceTriggerFiredCallback(this, m_movieClip.currentSequence.name, m_movieClip.currentFrameNumber, null);
		}
	}

	//==============================================================================
	//	Accessors
	//==============================================================================
	public string currentSequenceID
	{
		// Returns an empty string when there is no clip or no current sequence.
		get { return m_movieClip == null ? string.Empty : ((m_movieClip.currentSequence == null) ? string.Empty : m_movieClip.currentSequence.name); }
	}

	public GAFBakedMovieClip movieClip
	{
		get { return m_movieClip; }
	}
}
