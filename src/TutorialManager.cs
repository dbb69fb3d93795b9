using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Mamanger de tutorial,
/// contiendra sequence
/// </summary>

public class TutorialManager : ManagerBase
{
	/// <summary>
	/// Relative path handed to Utils.GetXMLDocument; if it fails to load, Init returns early and
	/// the manager stays uninitialized.
	/// </summary>
	private const string PATH = "XML/Tutorials/Tutorials.xml";
	
	// m_sequences est un dictionary, key == type de tutorial, value == object de tutorial sequence 
	private Dictionary<string, TutorialSequence> m_sequences;

	// m_requiredSequences est un dictionary, key == string de quete requise, value == List de tutorial sequence qui a besoin de cette quete
	private Dictionary<string, List<TutorialSequence>> m_requiredSequences;

	private List<TutorialSequence> m_activeSequences;
	private bool m_blockInput;

	private static TutorialManager m_instance = null;
	public static TutorialManager Instance
	{
		get
		{
			return m_instance;
		}
	}

	/// <summary>
	/// Only the first instance registers; a later one stays live but Instance keeps pointing at the
	/// first.
	/// </summary>
	public	void Awake()
	{
		if (m_instance == null)
		{
			m_instance = this;

		}

	}

	public override void Init()
	{
		// Charge Xml Tutorials
		XmlDocument xml;

		// On a load failure the dictionaries stay null and m_initialized stays false, so Reset,
		// LateUpdate and IsComplete do nothing and IsButtonAllowed allows everything.
		try
		{
			xml = Utils.GetXMLDocument(PATH);
		}
		catch (Exception e)
		{
			Debug.LogWarning(String.Format("Failed to load tutorial definitions from '{0}' ({1})", PATH, e.Message));
			return;
		}

		// Create all the data structs
		m_sequences = new Dictionary<string, TutorialSequence>();
		m_requiredSequences = new Dictionary<string, List<TutorialSequence>>();
		m_activeSequences = new List<TutorialSequence>();

		// Fill sequence dictorionary
		// Save xml data into dictionary
		foreach (XmlNode node in xml.SelectSingleNode("Tutorials").ChildNodes)
		{
			// Each child of the Tutorials node names the file of one sequence through its "path"
			// attribute.
			TutorialSequence sequence = new TutorialSequence(XMLHelper.GetAttributeString(node, "path", string.Empty));

			// On a duplicate id the first sequence stays in m_sequences, but the duplicate is
			// still added to m_requiredSequences below.
			if (!m_sequences.ContainsKey(sequence.id))
			{
				m_sequences.Add(sequence.id, sequence);
			}

			// remplit la dictionary avec les propriétés de sequence requise
			if (!string.IsNullOrEmpty(sequence.requiredSequenceID))
			{
				// il faut commencer par remplir la dictionary avant d'essayer rajouter des trucs à l'intérieur
				if (!m_requiredSequences.ContainsKey(sequence.requiredSequenceID))
				{
					// je lui rajoute une liste de tutorial sequence qui requiert cette sequence
					m_requiredSequences.Add(sequence.requiredSequenceID, new List<TutorialSequence>());
				}
				// Several sequences may wait on the same required id; all of them get activated
				// when it completes.
				m_requiredSequences[sequence.requiredSequenceID].Add(sequence);

				// rajoute au dictionnaire m_requiredSequences l'id de la sequence requise ( key )
				// rajoute à la value une liste de sequence
			}
		}

		// Initialisation terminée
		m_initialized = true;

		// Reset and reactivate needed sequences
		Reset();
	}

	public void OnEnable()
	{
		// A newly loaded profile may carry different statuses, so every sequence is reset and the
		// active list rebuilt from it.
		EventManager.OnProfileLoaded += Reset;
	}

	public void OnDisable()
	{
		EventManager.OnProfileLoaded -= Reset;
	}

	public void Reset()
	{
		// Can't reset if not initialized!
		if (!m_initialized)
		{
			return;
		}

		// Reset all active sequences
		m_blockInput = false;
		// Sequences are reset before the active list is rebuilt so that Activate starts from their
		// initial state.
		foreach (TutorialSequence sequence in m_sequences.Values)
		{
			sequence.Reset();
		}

		// Refresh active sequences
		m_activeSequences.Clear();
		// Status is read from the profile, not from the sequence, so progress survives a restart.
		// A COMPLETE sequence is never reactivated here.
		foreach (KeyValuePair<string, TutorialSequence> kvp in m_sequences)
		{
			// La sequence est déja active
			if (Profile.Instance.tutorials.GetStatus(kvp.Key) == ProfileTutorials.Status.ACTIVE)
			{
				ActivateSequence(kvp.Value);
			}
			// la sequence n'est pas active, on remplit la liste de sequence
			else if (Profile.Instance.tutorials.GetStatus(kvp.Key) == ProfileTutorials.Status.NONE && string.IsNullOrEmpty(kvp.Value.requiredSequenceID))
			{
				// Activation
				ActivateSequence(kvp.Value);
			}
			// la sequence n'est pas active et la quete requise est terminé, on remplit la liste de sequence
			else if (Profile.Instance.tutorials.GetStatus(kvp.Key) == ProfileTutorials.Status.NONE && Profile.Instance.tutorials.GetStatus(kvp.Value.requiredSequenceID) == ProfileTutorials.Status.COMPLETE)
			{
				ActivateSequence(kvp.Value);
			}
		}

		// Ouverture instantanées des portes si tous les tutos sont à COMPLETE
		if (IsComplete())
		{
			// Also covers a profile that was already fully complete when it loaded.
			ProgressGateManager.Instance.OpenAll();
		}
	}

	/// <summary>
	/// Active la sequence passés en argument
	/// </summary>
	private void ActivateSequence(TutorialSequence sequence)
	{
		if (sequence != null)
		{
			m_activeSequences.Add(sequence);
			sequence.Activate();
			// Activating also writes ACTIVE to the profile, which is only saved after a later
			// completion in LateUpdate.
			Profile.Instance.tutorials.SetStatus(sequence.id, ProfileTutorials.Status.ACTIVE);
		}
	}

	public void LateUpdate()
	{
		// Can't update if not initialized!
		if (!m_initialized)
		{
			return;
		}

		List<TutorialSequence> consumed = null;
		// Walks backwards while collecting; removal happens afterwards so the list isn't changed
		// mid-iteration.
		for (int i = m_activeSequences.Count - 1; i >= 0; i--)
		{
			if (!m_activeSequences[i].done && !m_activeSequences[i].ShouldSkip())
			{
				m_activeSequences[i].Update(Time.unscaledDeltaTime);
			}
			else
			{
				if (consumed == null)
				{
					consumed = new List<TutorialSequence>();
				}

				// A sequence reaches this point either because it is done or because it should be
				// skipped; only the second case calls Skip, yet both are stored as COMPLETE.
				if (m_activeSequences[i].ShouldSkip())
				{
					m_activeSequences[i].Skip();
				}

				consumed.Add(m_activeSequences[i]);
			}
		}

		// remove consumed kvp
		if (consumed != null)
		{
			for (int i = 0; i < consumed.Count; i++)
			{
				Profile.Instance.tutorials.SetStatus(consumed[i].id, ProfileTutorials.Status.COMPLETE);

				// Dependents activated here are appended to m_activeSequences and first get
				// updated on the next frame.
				if (m_requiredSequences.ContainsKey(consumed[i].id) && m_requiredSequences[consumed[i].id] != null)
				{
					foreach (TutorialSequence sequenceRequise in m_requiredSequences[consumed[i].id])
					{
						// Only NONE dependents start, so one that is already active or
						// complete is never restarted.
						if (Profile.Instance.tutorials.GetStatus(sequenceRequise.id) == ProfileTutorials.Status.NONE)
						{
							ActivateSequence(sequenceRequise);
						}
					}
				}

				m_activeSequences.Remove(consumed[i]);
			}

			// Autochekc if all sequences are done
			if (IsComplete())
			{
				ProgressGateManager.Instance.OpenAll();
			}

			// Save modifications
			Profile.Instance.Save();
		}
	}

	public void Pause()
	{
		if (m_activeSequences != null)
		{
			foreach (TutorialSequence sequence in m_activeSequences)
			{
				sequence.Pause();
			}
		}
	}

	public void Resume()
	{
		if (m_activeSequences != null)
		{
			foreach (TutorialSequence sequence in m_activeSequences)
			{
				sequence.Resume();
			}
		}
	}

	public List<TutorialSequence> activeSequences
	{
		get
		{
			return m_activeSequences;
		}
	}

	public bool blockInput
	{
		get
		{
			return m_blockInput;
		}
		set
		{
			m_blockInput = value;
		}
	}

	/// <summary>
	/// Tells if a button is allowed to be pressed.
	/// </summary>
	/// <returns><c>true</c>, if button has to be clickable, <c>false</c> otherwise.</returns>
	public bool IsButtonAllowed(string name)
	{
		// general block
		if (m_blockInput)
		{
			return false;
		}

		// With no tutorial active, every button is allowed unless m_blockInput is set.
		if (m_activeSequences == null || m_activeSequences.Count <= 0)
		{
			return true;
		}
		// A button is allowed only if every active sequence allows it.
		foreach (TutorialSequence sequence in m_activeSequences)
		{
			if (!sequence.IsButtonAllowed(name))
			{
				return false;
			}
		}

		return true;
	}

	public bool IsComplete()
	{
		// Returns false before init, so the gates stay closed if the definitions failed to load.
		if (!m_initialized || m_sequences == null)
		{
			return false;
		}

		foreach (TutorialSequence sequence in m_sequences.Values)
		{
			// With zero sequences loaded this loop never runs and the method returns true.
			if (Profile.Instance.tutorials.GetStatus(sequence.id) != ProfileTutorials.Status.COMPLETE)
			{
				return false;
			}
		}

		return true;
	}
}
