using UnityEngine;

/// <summary>
/// Base menu localization script. Put in the top most parent of any menu to localize.
/// This way the panel will "listen" for the game-event of language changing.
/// </summary>
[RequireComponent (typeof(UILabel))]
public class MenuLocalization : MonoBehaviour {

	//------------------------------------------------------------------------//
	// DATA																	  //
	//------------------------------------------------------------------------//
	
	[Tooltip("ID of localized string. If empty, the label's content will be used as the ID.")]
	public string m_stringID;

	public bool m_refreshOnUpdate = false;
	
	UILabel m_label;

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	public void Start(){
		m_label = GetComponent<UILabel>();
		
		if(m_label != null){
			
			// Get label. Use it to define the StringManager ID
			if(string.IsNullOrEmpty(m_stringID)){
				// An empty ID takes the label's text from edit time as the ID, and it is captured
				// only once.
				m_stringID = m_label.text;
			}	
			
			// Refresh!!
			Refresh();
		}	
	}

    public void OnEnable(){
		// On the first enable, OnEnable runs before Start, while the label is still null, so this
		// Refresh does nothing until Start has run.
		Refresh();
		EventManager.OnLanguageChanged += OnLanguageChanged;
	}
	
	public void OnDisable(){
		EventManager.OnLanguageChanged -= OnLanguageChanged;
	}

	public void Refresh()
	{
		if(m_label != null && !string.IsNullOrEmpty(m_stringID))
		{
			string newString = StringManager.Instance.GetString(m_stringID);
			// A null lookup leaves the current label text unchanged.
			if (newString != null)
			{
				m_label.text = newString;	
			}
		}
	}

	public void Update()
    {
        if (m_refreshOnUpdate)
            Refresh();
    }

    private void OnLanguageChanged(string newLanguageID) {
		Refresh();
	}

	// Editor convenience methods, called when clicking and item in the context menu
	[ContextMenu("Copy ID from label")]
	void CopyIDFromLabel(){
		UILabel label = GetComponent<UILabel>();

		if(label != null){
			m_stringID = label.text;
		}
	}

	[ContextMenu("Set string")]
	void SetString(){
		UILabel label = GetComponent<UILabel>();

		if(label == null || string.IsNullOrEmpty(m_stringID)){
				return;
		}
		
		// Temporarily add a StringManager to the object, so we can save labels without running the game
		StringManager strMgr = gameObject.AddComponent<StringManager>();
		strMgr.Init();
		
		label.text = strMgr.GetString(m_stringID);
		
		// Destroy the StringManager afterwards
		DestroyImmediate(strMgr);
		
		
	}
}
