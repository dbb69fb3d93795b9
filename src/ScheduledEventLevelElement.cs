/*
 * Shows one level of a scheduled event: difficulty name and colour, stamina cost, up to five enemy
 * elemental icons, a completion checkmark and the reward the player can still earn. Create
 * instantiates the prefab under a given parent. Init binds the child widgets, builds the reward
 * view, hooks the button and calls Refresh. Refresh rereads the level data from LevelManager and
 * the player's status from Profile each time, so it can run again after progress changes. Clicks
 * pass the element itself to the owner's callback, which reads eventID and levelID from it.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class ScheduledEventLevelElement : MonoBehaviour {
	
	// Events
	public delegate void ClickCallback(ScheduledEventLevelElement element);
	
	
	// Lookup tables
	private static readonly Dictionary<Level.Difficulty, string> DIFFICULTY_NAMES = new Dictionary<Level.Difficulty, string>()
	{
		{ Level.Difficulty.VERY_EASY, "SCHEDULED_EVENT_DIFFICULTY_VERY_EASY" },
		{ Level.Difficulty.EASY, "SCHEDULED_EVENT_DIFFICULTY_EASY" },
		{ Level.Difficulty.MEDIUM, "SCHEDULED_EVENT_DIFFICULTY_MEDIUM" },
		{ Level.Difficulty.HARD, "SCHEDULED_EVENT_DIFFICULTY_HARD" },
		{ Level.Difficulty.VERY_HARD, "SCHEDULED_EVENT_DIFFICULTY_VERY_HARD" },
		{ Level.Difficulty.GODLIKE, "SCHEDULED_EVENT_DIFFICULTY_GODLIKE" },
		{ Level.Difficulty.IMPOSSIBLE, "SCHEDULED_EVENT_DIFFICULTY_IMPOSSIBLE" }
	};
	
	/// <summary>
	/// This table and the names above must both hold every difficulty a level can have; indexing a
	/// missing one throws in Refresh.
	/// </summary>
	private static readonly Dictionary<Level.Difficulty, Color32> DIFFICULTY_COLORS = new Dictionary<Level.Difficulty, Color32>()
	{
		{ Level.Difficulty.VERY_EASY, new Color32(15, 225, 232, 255) },
		{ Level.Difficulty.EASY, new Color32(62, 220, 21, 255) },
		{ Level.Difficulty.MEDIUM, new Color32(251, 175, 34, 255) },
		{ Level.Difficulty.HARD, new Color32(230, 72, 23, 255) },
		{ Level.Difficulty.VERY_HARD, new Color32(152, 9, 9, 255) },
		{ Level.Difficulty.GODLIKE, new Color32(96, 20, 160, 255) },
		{ Level.Difficulty.IMPOSSIBLE, new Color32(45, 35, 50, 255) }
	};
	
	/// <summary>
	/// Sprite name per elemental type, used for the enemy icons in Refresh.
	/// </summary>
	public static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_SPRITES = new Dictionary<Character.ElementalType, string>()
	{
		{ Character.ElementalType.WATER, "UI_Elemental_Big_Water" },
		{ Character.ElementalType.FIRE, "UI_Elemental_Big_Fire" },
		{ Character.ElementalType.NATURE, "UI_Elemental_Big_Nature" },
		{ Character.ElementalType.LIGHT, "UI_Elemental_Big_Light" },
		{ Character.ElementalType.DARK, "UI_Elemental_Big_Dark" }
	};

	private const string PREFAB_PATH = "Prefabs/UI/General/ScheduledEventLevelElement";
	
	// Members
	private string 		m_eventID;
	
	private string		m_levelID;
	
	private ClickCallback	m_clickCallback;
	
	private UISprite		m_difficultyBackground;
	
	private UILabel			m_difficultyLabel;

    private UISprite[]    m_enemyElementalIcons;

	private UILabel			m_staminaCostValueLabel;
	
	private UISprite        m_checkmark;
	
	private GameObject		m_potentialRewardsContainer;
	
	private GameObject		m_potentialRewardsVisualLocator;
	
	private MenuEventReward m_potentialReward;

	private UILabel			m_potentialRewardsCaptionLabel;
	
	
	
	// Creation
	public static ScheduledEventLevelElement Create(Transform parent, string eventID, string levelID, ClickCallback clickCallback)
	{
		// Instantiate the element
		GameObject containerObject = Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		
		// Re-parent it to the passed in transform
		containerObject.transform.parent = parent;
		containerObject.transform.localPosition = Vector3.zero;
		containerObject.transform.localScale = Vector3.one;
		// The object is named after the level ID.
		containerObject.name = string.Format("{0}", levelID);
		
		ScheduledEventLevelElement element = containerObject.AddComponent<ScheduledEventLevelElement>();
		element.Init(eventID, levelID, clickCallback);
		
		return element;
	}
	
	
	// Public methods
	public void Refresh()
	{
		// Extract the level properties
        LevelProperties levelProperties = LevelManager.Instance.scheduledEvents.GetLevel(m_eventID, m_levelID);
		// When the level is not found, nothing on the element is updated.
		if (levelProperties != null)
		{
			m_difficultyBackground.color = DIFFICULTY_COLORS[levelProperties.difficulty];
			m_difficultyLabel.text = StringManager.Instance.GetString(ScheduledEventLevelElement.DIFFICULTY_NAMES[levelProperties.difficulty]);
			// "n0" groups thousands with no decimals; for example, 1500 becomes "1,500" in an
			// English culture.
			m_staminaCostValueLabel.text = string.Format("{0:n0}", levelProperties.staminaCost);

            // The hash of the active event's formatted start date goes to GetEnemyElementals along
            // with 0; an event that is not currently active uses 0 instead.
            int schedulingHash = 0;
            if (ScheduleManager.Instance.activeEventsByID.ContainsKey(m_eventID))
            {
                schedulingHash = Utils.GetHash(ScheduleManager.Instance.activeEventsByID[m_eventID].startingDate.ToString("yyyyMMddhhmmss"));
            }

            List<Character.ElementalType> enemyElementals = levelProperties.GetEnemyElementals(0, schedulingHash);

			// The first icons get the listed elementals and the rest are hidden. For example, two
			// elementals show icons 0 and 1 and hide icons 2 to 4; elementals past the fifth are
			// not shown.
			for (int i = 0; i < m_enemyElementalIcons.Length; ++i)
            {
				if (i < enemyElementals.Count)
				{
					m_enemyElementalIcons[i].spriteName = ELEMENTAL_SPRITES[enemyElementals[i]];
					m_enemyElementalIcons[i].gameObject.SetActive(true);
				}
				else
				{
					m_enemyElementalIcons[i].gameObject.SetActive(false);
				}
			}
			
			// The checkmark needs a completed level whose repeat reward is non-empty and differs
			// from the first-time reward.
			if (Profile.Instance.scheduledEvents.GetLevelStatus(m_eventID, m_levelID) == ProfileScheduledEvents.LevelEntry.Status.COMPLETED && 
				!string.IsNullOrEmpty(levelProperties.reward) && 
				levelProperties.reward != levelProperties.firstTimeReward)
			{
				m_checkmark.gameObject.SetActive(true);
			}
			else
			{
				m_checkmark.gameObject.SetActive(false);
			}
			
			// Refresh the potential rewards
			if (string.IsNullOrEmpty(levelProperties.displayName))
			{
				// Falls back to the generic caption when the level has no display name of its own.
				m_potentialRewardsCaptionLabel.text = StringManager.Instance.GetString("SCHEDULED_EVENTS_LEVEL_REWARDS_CAPTION");
			}
			else
			{
				m_potentialRewardsCaptionLabel.text = StringManager.Instance.GetString(levelProperties.displayName);
			}

            // Completed levels show the repeat reward; levels not yet completed show the
            // first-time reward.
            m_potentialReward.Show(Profile.Instance.scheduledEvents.GetLevelStatus(m_eventID, m_levelID) ==
                                   ProfileScheduledEvents.LevelEntry.Status.COMPLETED ? 
                                   levelProperties.reward : levelProperties.firstTimeReward, 0, 1);
		}
	}
	
	
	// Properties
	public string eventID
	{
		get { return m_eventID; }
	}
	
	public string levelID
	{
		get { return m_levelID; }
	}
	
	
	// Internal
	private void Init(string eventID, string levelID, ClickCallback clickCallback)
	{
		m_eventID = eventID;
		m_levelID = levelID;
		m_clickCallback = clickCallback;
		
		Utils.BindComponent<UISprite>(ref m_difficultyBackground, "DifficultyBackground", transform);
		Utils.BindComponent<UILabel>(ref m_difficultyLabel, "DifficultyLabel", transform);
		Utils.BindComponent<UILabel>(ref m_staminaCostValueLabel, "StaminaCostValueLabel", transform);
		Utils.BindComponent<UISprite>(ref m_checkmark, "Checkmark", transform);

        // Bind the elemental icons
        m_enemyElementalIcons = new UISprite[5];
        // Five icon slots, bound to children named ElementalIcon0 to ElementalIcon4.
        for (int i = 0; i < m_enemyElementalIcons.Length; ++i)
        {
            Utils.BindComponent<UISprite>(ref m_enemyElementalIcons[i], string.Format("ElementalIcon{0}", i), transform);
        }

		// Instantiate the potential rewards
		Utils.BindGameObject(ref m_potentialRewardsContainer, "PotentialRewardsContainer", transform);
		// The locator and caption are looked up under the rewards container, so the container must
		// be bound first.
		Utils.BindGameObject(ref m_potentialRewardsVisualLocator, "PotentialRewardsVisualLocator", m_potentialRewardsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_potentialRewardsCaptionLabel, "PotentialRewardsCaptionLabel", m_potentialRewardsContainer.transform);
		
		m_potentialReward = MenuEventReward.Create(m_potentialRewardsVisualLocator.transform);
		
		// Register to the level's button
		UIButton levelButton = GetComponentInChildren<UIButton>(true);
		
		// GetComponentInChildren(true) also searches inactive children, so the button is found
		// even when it starts disabled.
		levelButton.onClick.Add(new EventDelegate(new EventDelegate.Callback(OnButtonClicked)));
		
		// Must come last, because it uses every binding and the reward view created above.
		Refresh();
	}
	
	private void OnButtonClicked()
	{
		if (m_clickCallback != null)
		{
			m_clickCallback(this);
		}
	}
}
