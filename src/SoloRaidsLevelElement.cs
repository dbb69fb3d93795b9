/*
 * Builds and updates one level card in the solo raid menu. Create instantiates the prefab and
 * calls Init. Init binds the child objects, sets the title, makes enemy portraits from the level's
 * first wave after a seeded shuffle, and makes reward visuals from the level's first-time reward.
 * Refresh reads the level's status from the profile and runs each Refresh step. The first step
 * picks one of six preset layouts from the portrait and reward counts, then moves the containers
 * and resizes the backgrounds. The button passes clicks to the callback given at creation when the
 * tutorial allows it.
 */
using System.Collections.Generic;

using UnityEngine;

[SelectionBase]
public class SoloRaidsLevelElement : MonoBehaviour
{
	/// <summary>
	/// Receives the element whose button was clicked, so one handler can serve many cards and read
	/// tierID and levelID from it.
	/// </summary>
	public delegate void ClickCallback(SoloRaidsLevelElement element);

	/// <summary>
	/// Init fills enemy grids in blocks of this size, and more portraits than this makes
	/// RefreshLayout choose a two-row enemy layout.
	/// </summary>
	private const int ENEMY_PORTRAITS_PER_GRID = 5;
	private const int REWARDS_PER_GRID = 3;
	private const float REWARD_VISUAL_SCALE = 1.27f;
	private const string PREFAB_PATH = "Prefabs/UI/General/SoloRaidsLevelElement";

	/// <summary>
	/// One entry per Layout value, indexed by casting the enum in SetLayout, so this order must
	/// match the enum's declaration order. The two complete layouts put rewards and power rating at
	/// zero because those containers are hidden for completed levels.
	/// </summary>
	private static readonly LayoutData[] LAYOUT_DATA = new LayoutData[]
	{
		new LayoutData
		{
			backgroundHeight = 620.0f,
			backgroundDarkFill = 0.43f,
			backgroundSeparatorY = -379.0f,
			enemiesContainerY = 0.0f,
			rewardsContainerY = -376.0f,
			rewardsFrameBackgroundHeight = 170.0f,
			buttonContainerY = -536.0f,
			powerRatingContainerY = -397.0f,
			completeContainerY = -517.0f
		},
		new LayoutData
		{
			backgroundHeight = 760.0f,
			backgroundDarkFill = 0.532f,
			backgroundSeparatorY = -380.0f,
			enemiesContainerY = 0.0f,
			rewardsContainerY = -376.0f,
			rewardsFrameBackgroundHeight = 306.0f,
			buttonContainerY = -628.0f,
			powerRatingContainerY = -492.0f,
			completeContainerY = -400.0f
		},
		new LayoutData
		{
			backgroundHeight = 840.0f,
			backgroundDarkFill = 0.335f,
			backgroundSeparatorY = -584.0f,
			enemiesContainerY = 0.0f,
			rewardsContainerY = -583.0f,
			rewardsFrameBackgroundHeight = 170.0f,
			buttonContainerY = -750.0f,
			powerRatingContainerY = -613.0f,
			completeContainerY = -400.0f
		},
		new LayoutData
		{
			backgroundHeight = 975.0f,
			backgroundDarkFill = 0.43f,
			backgroundSeparatorY = -581.0f,
			enemiesContainerY = 0.0f,
			rewardsContainerY = -583.0f,
			rewardsFrameBackgroundHeight = 306.0f,
			buttonContainerY = -834.0f,
			powerRatingContainerY = -696.0f,
			completeContainerY = -400.0f
		},
		new LayoutData
		{
			backgroundHeight = 500.0f,
			backgroundDarkFill = 0.285f,
			backgroundSeparatorY = -384.0f,
			enemiesContainerY = 0.0f,
			rewardsContainerY = 0.0f,
			rewardsFrameBackgroundHeight = 142.0f,
			buttonContainerY = -417.0f,
			powerRatingContainerY = 0.0f,
			completeContainerY = -425.0f
		},
		new LayoutData
		{
			backgroundHeight = 720.0f,
			backgroundDarkFill = 0.23f,
			backgroundSeparatorY = -578.0f,
			enemiesContainerY = 0.0f,
			rewardsContainerY = 0.0f,
			rewardsFrameBackgroundHeight = 142.0f,
			buttonContainerY = -392.0f,
			powerRatingContainerY = 0.0f,
			completeContainerY = -640.0f
		}
	};

	private string m_tierID;
	private string m_levelID;
	private ClickCallback m_clickCallback;
	private Transform m_backgroundContainer;
	private UITexture m_backgroundBright;
	private UITexture m_backgroundDark;
	private UITexture m_backgroundSeparator;
	private Transform m_titleContainer;
	private UILabel m_titleLabel;
	private GameObject m_titleIconActive;
	private GameObject m_titleIconInactive;
	private Transform m_enemiesContainer;
	/// <summary>
	/// Every UIGrid under the enemies container, inactive ones included. Their count limits how
	/// many portraits Init makes, at five per grid.
	/// </summary>
	private UIGrid[] m_enemiesGrid;
	private List<MenuEnemyPortrait> m_enemyPortraits;
	private Transform m_rewardsContainer;
	private UITexture m_rewardsFrameBackground;
	private UIGrid[] m_rewardsGrid;
	private List<MenuEventReward> m_rewardVisuals;
	private Transform m_buttonContainer;
	private GameObject m_buttonActive;
	private GameObject m_buttonInactive;
	private Transform m_powerRatingContainer;
	private UILabel m_powerRatingValueLabel;
	private Transform m_completeContainer;

	private class LayoutData
	{
		public float backgroundHeight { get; set; }
		public float backgroundDarkFill { get; set; }
		public float backgroundSeparatorY { get; set; }
		public float enemiesContainerY { get; set; }
		public float rewardsContainerY { get; set; }
		public float rewardsFrameBackgroundHeight { get; set; }
		public float buttonContainerY { get; set; }
		public float powerRatingContainerY { get; set; }
		public float completeContainerY { get; set; }
	}

	/// <summary>
	/// Places the new card at zero local position with unit scale under parent, then initializes
	/// it. Create does not call Refresh, so the layout and status visuals stay as in the prefab
	/// until the caller calls Refresh.
	/// </summary>
	public static SoloRaidsLevelElement Create(Transform parent, string tierID, string levelID, ClickCallback clickCallback)
	{
		GameObject obj = (GameObject)GameObject.Instantiate((GameObject)Utils.GetResource(PREFAB_PATH, true));
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.name = string.Format("Element-{0}", levelID);

		SoloRaidsLevelElement element = obj.AddComponent<SoloRaidsLevelElement>();
		element.Init(tierID, levelID, clickCallback);
		return element;
	}

	/// <summary>
	/// Reads the status once and passes it to every step. Init must have run first, because the
	/// layout choice counts the portrait and reward lists that Init builds.
	/// </summary>
	public void Refresh()
	{
		ProfileSoloRaids.LevelEntry.Status status = Profile.Instance.soloRaids.GetLevelStatus(m_tierID, m_levelID);
		RefreshLayout(status);
		RefreshTitle(status);
		RefreshPortraits(status);
		RefreshButton(status);
		RefreshPowerRating(status);
		RefreshRewards(status);
		RefreshComplete(status);
	}

	public string tierID { get { return m_tierID; } }
	public string levelID { get { return m_levelID; } }
	/// <summary>
	/// Set by SetLayout from the chosen preset, so read it after Refresh. For example, one enemy
	/// row and one reward row give 620.
	/// </summary>
	public float height { get { return m_backgroundBright.height; } }

	private enum Layout
	{
		ENEMY_1_REWARDS_1,
		ENEMY_1_REWARDS_2,
		ENEMY_2_REWARDS_1,
		ENEMY_2_REWARDS_2,
		ENEMY_1_COMPLETE,
		ENEMY_2_COMPLETE
	}

	private void RefreshLayout(ProfileSoloRaids.LevelEntry.Status status)
	{
		// Example: 7 enemies is more than 5, so two rows; 3 rewards is not more than 3, so one
		// row. An incomplete level then gets ENEMY_2_REWARDS_1.
		int enemies = (m_enemyPortraits.Count > ENEMY_PORTRAITS_PER_GRID ? 2 : 1);
		int rewards = (m_rewardVisuals.Count > REWARDS_PER_GRID ? 2 : 1);
		bool complete = (status == ProfileSoloRaids.LevelEntry.Status.COMPLETED);
		// A completed level ignores the reward count because its rewards are hidden. Each count is
		// 1 or 2, so one branch always matches.
		if (enemies == 1 && rewards == 1 && !complete) { SetLayout(Layout.ENEMY_1_REWARDS_1); }
		else if (enemies == 1 && rewards == 2 && !complete) { SetLayout(Layout.ENEMY_1_REWARDS_2); }
		else if (enemies == 2 && rewards == 1 && !complete) { SetLayout(Layout.ENEMY_2_REWARDS_1); }
		else if (enemies == 2 && rewards == 2 && !complete) { SetLayout(Layout.ENEMY_2_REWARDS_2); }
		else if (enemies == 1 && complete) { SetLayout(Layout.ENEMY_1_COMPLETE); }
		else if (enemies == 2 && complete) { SetLayout(Layout.ENEMY_2_COMPLETE); }
	}

	private void RefreshTitle(ProfileSoloRaids.LevelEntry.Status status)
	{
		// Only UNLOCKED shows the active icon; LOCKED and COMPLETED both show the inactive one.
		m_titleIconActive.SetActive(status == ProfileSoloRaids.LevelEntry.Status.UNLOCKED);
		m_titleIconInactive.SetActive(!(status == ProfileSoloRaids.LevelEntry.Status.UNLOCKED));
	}

	private void RefreshPortraits(ProfileSoloRaids.LevelEntry.Status status)
	{
		foreach (MenuEnemyPortrait portrait in m_enemyPortraits)
		{
			switch (status)
			{
				// Locked and unlocked levels show portraits the same way, and only completion
				// marks them defeated.
				case ProfileSoloRaids.LevelEntry.Status.LOCKED: portrait.active = true; portrait.defeated = false; break;
				case ProfileSoloRaids.LevelEntry.Status.UNLOCKED: portrait.active = true; portrait.defeated = false; break;
				case ProfileSoloRaids.LevelEntry.Status.COMPLETED: portrait.active = false; portrait.defeated = true; break;
			}
		}
	}

	private void RefreshButton(ProfileSoloRaids.LevelEntry.Status status)
	{
		// A completed level has no button. Otherwise the active face shows for UNLOCKED and the
		// inactive face for LOCKED.
		m_buttonContainer.gameObject.SetActive(!(status == ProfileSoloRaids.LevelEntry.Status.COMPLETED));
		m_buttonActive.SetActive(status == ProfileSoloRaids.LevelEntry.Status.UNLOCKED);
		m_buttonInactive.SetActive(status == ProfileSoloRaids.LevelEntry.Status.LOCKED);
	}

	private void RefreshPowerRating(ProfileSoloRaids.LevelEntry.Status status)
	{
		float powerRating = LevelManager.Instance.soloRaids.GetLevel(m_tierID, m_levelID).recommendedPowerRating;
		// The container is hidden on completion or when the rating is zero or less, but the label
		// text is set either way. Example: 12345.6 rounds to 12346 and is shown with the current
		// culture's group separator, such as 12,346.
		m_powerRatingContainer.gameObject.SetActive(status != ProfileSoloRaids.LevelEntry.Status.COMPLETED && powerRating > 0.0f);
		m_powerRatingValueLabel.text = string.Format("{0:n0}", Mathf.RoundToInt(powerRating));
	}

	private void RefreshRewards(ProfileSoloRaids.LevelEntry.Status status)
	{
		m_rewardsContainer.gameObject.SetActive(!(status == ProfileSoloRaids.LevelEntry.Status.COMPLETED));
	}

	private void RefreshComplete(ProfileSoloRaids.LevelEntry.Status status)
	{
		m_completeContainer.gameObject.SetActive(status == ProfileSoloRaids.LevelEntry.Status.COMPLETED);
	}

	private void SetLayout(Layout layout)
	{
		// The cast depends on LAYOUT_DATA having an entry for every Layout value.
		LayoutData data = LAYOUT_DATA[(int)layout];

		// Heights are cut to whole units. Both backgrounds share one height, and the dark one is
		// filled only to the preset fraction.
		m_backgroundBright.height = (int)(data.backgroundHeight);
		m_backgroundDark.height = (int)(data.backgroundHeight);
		m_backgroundDark.fillAmount = data.backgroundDarkFill;
		// Each position update keeps the current x and z and replaces only y.
		m_backgroundSeparator.transform.localPosition = new Vector3(m_backgroundSeparator.transform.localPosition.x, data.backgroundSeparatorY, m_backgroundSeparator.transform.localPosition.z);
		m_enemiesContainer.localPosition = new Vector3(m_enemiesContainer.localPosition.x, data.enemiesContainerY, m_enemiesContainer.localPosition.z);
		m_rewardsContainer.localPosition = new Vector3(m_rewardsContainer.localPosition.x, data.rewardsContainerY, m_rewardsContainer.localPosition.z);
		m_rewardsFrameBackground.height = (int)(data.rewardsFrameBackgroundHeight);
		m_completeContainer.localPosition = new Vector3(m_completeContainer.localPosition.x, data.completeContainerY, m_completeContainer.localPosition.z);
		m_buttonContainer.localPosition = new Vector3(m_buttonContainer.localPosition.x, data.buttonContainerY, m_buttonContainer.localPosition.z);
		m_powerRatingContainer.localPosition = new Vector3(m_powerRatingContainer.localPosition.x, data.powerRatingContainerY, m_powerRatingContainer.localPosition.z);
	}

	/// <summary>
	/// Builds everything that does not change with status: bindings, title, portraits, reward
	/// visuals and the click hook. Each child is looked up under a container bound just before it,
	/// so a container must be bound before its children.
	/// </summary>
	private void Init(string tierID, string levelID, ClickCallback clickCallback)
	{
		m_tierID = tierID;
		m_levelID = levelID;
		m_clickCallback = clickCallback;

		Utils.BindTransform(ref m_backgroundContainer, "BackgroundContainer", transform);
		Utils.BindComponent(ref m_backgroundBright, "BackgroundBright", m_backgroundContainer);
		Utils.BindComponent(ref m_backgroundDark, "BackgroundDark", m_backgroundContainer);
		Utils.BindComponent(ref m_backgroundSeparator, "BackgroundSeparator", m_backgroundContainer);

		Utils.BindTransform(ref m_titleContainer, "TitleContainer", transform);
		Utils.BindComponent(ref m_titleLabel, "TitleLabel", m_titleContainer);
		Utils.BindGameObject(ref m_titleIconActive, "TitleIconActive", m_titleContainer);
		Utils.BindGameObject(ref m_titleIconInactive, "TitleIconInactive", m_titleContainer);
		// The last level in the tier gets the final title, and the others are numbered from one.
		// Example: in a tier of five levels, index 4 reaches 5 - 1 and shows the final title,
		// while index 2 shows the normal title with 3.
		if (LevelManager.Instance.soloRaids.GetLevel(m_tierID, m_levelID).index >= LevelManager.Instance.soloRaids.tiersByID[m_tierID].levels.Count - 1)
		{
			m_titleLabel.text = StringManager.Instance.GetString("SOLO_RAIDS_ELEMENT_TITLE_FINAL");
		}
		else
		{
			m_titleLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_ELEMENT_TITLE"), LevelManager.Instance.soloRaids.GetLevel(m_tierID, m_levelID).index + 1);
		}

		Utils.BindTransform(ref m_enemiesContainer, "EnemiesContainer", transform);
		m_enemiesGrid = m_enemiesContainer.GetComponentsInChildren<UIGrid>(true);
		m_enemyPortraits = new List<MenuEnemyPortrait>();
		// The shuffle seed depends only on the event end date, the tier ID and the level ID. The
		// portraits come from waves[0] as read after ShuffleWaves.
		int hash = Utils.GetHash(LevelManager.Instance.soloRaids.endDate.ToString("yyyyMMddhhmmss") + m_tierID + m_levelID);
		LevelManager.Instance.soloRaids.GetLevel(m_tierID, m_levelID).ShuffleWaves(hash);
		WaveProperties wave = LevelManager.Instance.soloRaids.GetLevel(m_tierID, m_levelID).waves[0];
		List<string> enemies = new List<string>();
		foreach (WaveEnemyProperties waveEnemy in wave.enemies) { enemies.Add(waveEnemy.id); }
		// Grid i gets enemies i*5 to i*5+4. Example: 7 enemies with two grids puts 5 in the first
		// and 2 in the second. Enemies beyond the grids' total capacity get no portrait.
		for (int i = 0; i < m_enemiesGrid.Length; i++)
		{
			for (int j = 0; j < ENEMY_PORTRAITS_PER_GRID; j++)
			{
				int index = i * ENEMY_PORTRAITS_PER_GRID + j;
				if (index < enemies.Count)
				{
					MenuEnemyPortrait portrait = MenuEnemyPortrait.Create(m_enemiesGrid[i].transform);
					portrait.id = enemies[index];
					m_enemyPortraits.Add(portrait);
				}
			}
			m_enemiesGrid[i].repositionNow = true;
		}

		Utils.BindTransform(ref m_rewardsContainer, "RewardsContainer", transform);
		Utils.BindComponent(ref m_rewardsFrameBackground, "RewardsFrameBackground", m_rewardsContainer);
		m_rewardsGrid = m_rewardsContainer.GetComponentsInChildren<UIGrid>(true);
		m_rewardVisuals = new List<MenuEventReward>();
		RewardProperties rewardProperties = RewardsManager.Instance.GetProperties(LevelManager.Instance.soloRaids.GetLevel(m_tierID, m_levelID).firstTimeReward);
		// With no properties or no display list, no visuals are made, and RefreshLayout then
		// counts one reward row.
		if (rewardProperties != null && rewardProperties.display != null)
		{
			for (int i = 0; i < m_rewardsGrid.Length; i++)
			{
				// Rewards are split the same way at three per grid: 4 display entries put 3 in the
				// first grid and 1 in the second. Each visual is shown by reward ID and display
				// index.
				for (int j = 0; j < REWARDS_PER_GRID; j++)
				{
					int index = i * REWARDS_PER_GRID + j;
					if (index < rewardProperties.display.Count)
					{
						MenuEventReward visual = MenuEventReward.Create(m_rewardsGrid[i].transform);
						visual.Show(rewardProperties.id, index, 1.0f);
						visual.transform.localScale = Vector3.one * REWARD_VISUAL_SCALE;
						m_rewardVisuals.Add(visual);
					}
				}
				m_rewardsGrid[i].repositionNow = true;
			}
		}

		Utils.BindTransform(ref m_buttonContainer, "ButtonContainer", transform);
		Utils.BindGameObject(ref m_buttonActive, "ButtonActive", m_buttonContainer);
		Utils.BindGameObject(ref m_buttonInactive, "ButtonInactive", m_buttonContainer);

		Utils.BindTransform(ref m_powerRatingContainer, "PowerRatingContainer", transform);
		Utils.BindComponent(ref m_powerRatingValueLabel, "PowerRatingValue", m_powerRatingContainer);

		Utils.BindTransform(ref m_completeContainer, "CompleteContainer", transform);

		// Takes the first UIButton under the card, inactive ones included.
		UIButton button = GetComponentInChildren<UIButton>(true);
		button.onClick.Add(new EventDelegate(OnButtonClicked));
		button.name = "level01";
	}

	private void OnButtonClicked()
	{
		// The tutorial check uses the level ID. If the check fails or no callback was given, the
		// click does nothing.
		if (TutorialManager.Instance.IsButtonAllowed(m_levelID))
		{
			if (m_clickCallback != null)
			{
				m_clickCallback(this);
			}
		}
	}

	private int CompareEnemies(string id1, string id2)
	{
		if (string.IsNullOrEmpty(id1) || string.IsNullOrEmpty(id2)) { return 0; }
		EnemyProperties enemy1 = EnemyManager.Instance.GetProperties(id1);
		EnemyProperties enemy2 = EnemyManager.Instance.GetProperties(id2);
		if (enemy1 == null || enemy2 == null) { return 0; }
		if (enemy1.type != enemy2.type) { return enemy1.type.CompareTo(enemy2.type); }
		if (!string.IsNullOrEmpty(enemy1.petID))
		{
			PetProperties pet1 = PetManager.Instance.GetProperties(enemy1.petID);
			PetProperties pet2 = PetManager.Instance.GetProperties(enemy2.petID);
			if (pet1 == null || pet2 == null) { return 0; }
			if (enemy1.elementalType != enemy2.elementalType) { return enemy1.elementalType.CompareTo(enemy2.elementalType); }
			if (pet1.rarity != pet2.rarity) { return pet1.rarity.CompareTo(pet2.rarity); }
			return enemy1.damage.CompareTo(enemy2.damage);
		}
		return enemy1.damage.CompareTo(enemy2.damage);
	}
}
