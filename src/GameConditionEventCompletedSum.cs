using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

//----------------------------------------------------------------------------
// XML usage:
//	<cond type="eventcompletedsum" required="5" difficulty="easy" />
//
// Notes:
//	Difficulty in ['easy', 'normal', 'hard', 'extreme']
//----------------------------------------------------------------------------

public class GameConditionEventCompletedSum : GameConditionEventListener {
	private int m_required;
	private int m_current;
	private bool m_hasDifficultyRequirement;
	private Level.Difficulty m_difficulty;

	// Expected attributes
	private static readonly Dictionary<string, bool> EXPECTED_ATTRIBUTES = new Dictionary<string, bool>() {
		{ "required", false },
		{ "difficulty", false }
	};

	//------------------------------------------------------------------------
	// PUBLIC METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="_xml">XmlNode containing the condition's setup.</param>
	public GameConditionEventCompletedSum(XmlNode _xml) : base(_xml) {
		VerifyAttributes(_xml, EXPECTED_ATTRIBUTES);
		// Defaults to 0 when absent.
		m_required = XMLHelper.GetAttributeInt(_xml, "required", 0);

		string difficultyString = XMLHelper.GetAttributeString(_xml, "difficulty", string.Empty);
		// An empty or missing difficulty means victories of any difficulty count.
		if (!string.IsNullOrEmpty(difficultyString)) {
			m_hasDifficultyRequirement = true;
			m_difficulty = Level.ParseDifficulty(difficultyString);
		} else {
			m_hasDifficultyRequirement = false;
		}
		m_current = 0;
	}

	/// <summary>
	/// Query the type of the condition.
	/// </summary>
	/// <returns>The type.</returns>
	public override string GetTypeString() {
		return "eventcompletedsum";
	}

	/// <summary>
	/// Register the specific event listeners
	/// </summary>
	protected override void RegisterListeners() {
		EventManager.OnLevelEnded += OnLevelEnded;
	}

	/// <summary>
	/// Release the specific event listeners
	/// </summary>
	protected override void ReleaseListeners() {
		EventManager.OnLevelEnded -= OnLevelEnded;
	}

	/// <summary>
	/// Check if condition is fulfilled.
	/// </summary>
	/// <returns>Whether the condition is fulfulled or not.</returns>
	public override bool IsMatched() {
		// A restored or overshot count above the requirement also matches.
		return (m_current >= m_required);
	}

	//------------------------------------------------------------------------
	// PRIVATE METHODS														  
	//------------------------------------------------------------------------

	/// <summary>
	/// Called level ended.
	/// </summary>
	/// <param name="level">Level that ended.</param>
	private void OnLevelEnded(Level level) {
		// Counts only scheduled-event victories; a null level or missing stats is ignored rather
		// than counted.
		if ((LevelManager.Instance.mode == LevelManager.Mode.SCHEDULED_EVENT) 
			&& level != null && level.stats != null && level.stats.victory) {
			if (!m_hasDifficultyRequirement
				|| (LevelManager.Instance.scheduledEvents.currentLevel.difficulty == m_difficulty)) {
				m_current++;
			}
		}
	}

	/// <summary>
	/// Sets condition entry.
	/// </summary>
	/// <param name="entry">Condition entry to set.</param>
	public override void SetEntry(ConditionEntry entry) {
		if (entry != null && entry.type == GetTypeString()) {
			// Restores the victory count; a mismatched or null entry leaves it unchanged.
			m_current = int.Parse(entry.param, CultureInfo.InvariantCulture);
		} else {
			// Oh-oh!
		}
	}

	/// <summary>
	/// Gets condition entry parameters.
	/// </summary>
	/// <returns>The condition entry parameters.</returns>
	public override ConditionEntry GetEntry() {
		// Generate and return generic condition entry
		return new ConditionEntry(GetTypeString(), m_current.ToString());
	}

	/// <summary>
	/// Necessary amount of progress for the condition to be considered matched.
	/// </summary>
	/// <returns>Amount of progress required complete this condition.</returns>
	public override float GetRequiredCompletion() {
		return m_required;
	}

	/// <summary>
	/// Current progress for the condition.
	/// </summary>
	/// <returns>Progress for the condition.</returns>
	public override float GetCurrentCompletion() {
		return m_current;
	}
}
