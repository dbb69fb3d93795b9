using UnityEngine;

/// <summary>
/// Controller class for the map displayed in the Select Level popup.
/// </summary>
[SelectionBase]
public class RegionMap : MonoBehaviour {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Position of the view port center relative to its size.
	/// </summary>
	private const float CENTER_OFFSET = 100f;

	//------------------------------------------------------------------------//
	// CALLBACK DEFINITION													  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Notify when a level is selected.
	/// </summary>
	public delegate void ClickCallback(string levelID);

	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	// Internal references
	private static RegionMap		m_instance = null;
	
	private string		m_loadedRegion;
	private UIPanel		m_mapContainer;
    private GameObject m_visual = null;
	private RegionMapLevelButton[] m_levelButtons;

	private ClickCallback	m_clickCallback = null;

	//------------------------------------------------------------------------//
	// PROPERTIES															  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// The sole instance class.
	/// </summary>
	public static RegionMap Instance {
		get { return m_instance; }
	}

    /// <summary>
    /// Setter only for the click callback.
    /// </summary>
    public ClickCallback clickCallback {
        set { m_clickCallback = value; }
    }

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Called once at the beginning of the game.
	/// </summary>
	public void Awake() {
		// The first instance to wake stays the global one; later ones are not registered and are
		// not destroyed.
		if(m_instance == null) {
			m_instance = this;
		}
	}

	public void Start() {

		gameObject.SetActive(true);
		Utils.BindComponent(ref m_mapContainer, "MapContainer", transform);

	}

	
	/// <summary>
	/// Load the map visual prefab for the selected region.
	/// </summary>
	/// <param name="regionID">The ID of the region to be loaded.</param>
	public void Load(string regionID) {
        gameObject.SetActive(true);

        // Load can run before Start, so the container is bound here as well.
        if (m_mapContainer == null) {
            Utils.BindComponent(ref m_mapContainer, "MapContainer", transform);
        }



        // Same as current loaded region?
		if(m_loadedRegion == regionID) {
			// Just refresh buttons
			for(int i = 0; i < m_levelButtons.Length; i++) {
				if(m_levelButtons[i] != null) m_levelButtons[i].Refresh();
			}
			// Assumes a visual already exists for this region; with nothing loaded, the loaded
			// region is null and only matches a null ID.
			m_visual.SetActive(true);

			return;
		}
		
        if (m_levelButtons != null) {
            for (int i = 0; i < m_levelButtons.Length; i++) {
                // The references are dropped, not destroyed; the button objects go away with the
                // visual below.
                m_levelButtons[i] = null;
            }
        }

		if (m_visual != null) {
            GameObject.Destroy(m_visual);
            m_visual = null;
		}
		
		// Throws if the region ID is unknown to the campaign.
		m_visual = GameObject.Instantiate(Utils.GetResource(LevelManager.Instance.campaign.regionsByID[regionID].mapPrefab) as GameObject) as GameObject;
        m_visual.transform.parent = m_mapContainer.transform;
        m_visual.transform.localScale = Vector3.one;
        m_visual.transform.localPosition = Vector3.zero;
		
        m_levelButtons = new RegionMapLevelButton[LevelManager.Instance.campaign.regionsByID[regionID].levels.Count];

		for(int i = 0; i < m_levelButtons.Length; i++) {
            // Buttons are looked up by level number with two digits, so the first level is "01"
            // and the tenth is "10".
            GameObject child = Utils.FindGameObject(m_visual.transform, string.Format("{0:00}",(i+1)));
			// Levels with no matching child keep a null entry; later refreshes skip them.
			if(child != null) {
				m_levelButtons[i] = RegionMapLevelButton.Create(child.transform, regionID, LevelManager.Instance.campaign.regionsByID[regionID].levels[i].id, OnLevelButtonClicked);
				m_levelButtons[i].Refresh();
			}
		}
				
		m_loadedRegion = regionID;
    }
	
	public void Hide() {


        if (m_mapContainer != null) {

            if (m_levelButtons != null) {
                for (int i = 0; i < m_levelButtons.Length; i++) {
                    m_levelButtons[i] = null;
                }
            }

            if (m_visual != null) {
                GameObject.Destroy(m_visual);
                m_visual = null;
            }

            // Clearing the region makes the next Load rebuild the map, even for the same region.
            m_loadedRegion = string.Empty;
        }
	}


	/// <summary>
	/// Setup map position to make given level visible.
	/// </summary>
	/// <param name="levelID">The ID of the level to be centered on.</param>
	public void CenterOnLevel(string levelID) {
	}
	
	//------------------------------------------------------------------------//
	// CALLBACKS															  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// A map level button has been clicked.
	/// </summary>
	/// <param name="_button">The button that triggered the event.</param>
	private void OnLevelButtonClicked(RegionMapLevelButton _button) {
		// Ignore button if it's null or it doesn't point to a valid level
		if(_button == null) return;
		// A button without a region or level ID never reaches the callback.
		if(string.IsNullOrEmpty(_button.regionID)) return;
		if(string.IsNullOrEmpty(_button.levelID)) return;
		
		// Ignore if callback is missing
		if(m_clickCallback == null) return;
		
		// Dispatch event
		m_clickCallback(_button.levelID);
	}
}
