using UnityEngine;
using System.Collections.Generic;

public class Lineup : MonoBehaviour
{
   [SerializeField] private int m_characterCountLimit = 0;

	#region Classes
	public class Character {
		public string id;
		public string displayName;
		public string model;
		public global::Character.ElementalType elementalType;
		public Pet.Rarity rarity;
		public Pet.Rarity rarityCap;
		public bool isPet;
		public bool isEnemy;
		public bool isBoss;
		public bool isPlaceholder;
		public int index;
	}
	#endregion

	private List <Character>					m_characters;
	private Dictionary <string, Character>		m_charactersByID;
   private int                                m_originalScreenWidth;
   private int                                m_originalScreenHeight;
    #region Public methods
    public void Awake()
{
       // cache original resolution so we can reset it on quit.
       m_originalScreenWidth = Screen.width;
       m_originalScreenHeight = Screen.height;

       // Caching above must happen first, or the original size is lost. Keeps the current
       // fullscreen mode.
       Screen.SetResolution(1920, 1080, Screen.fullScreen);

       // Keeps updating when the window loses focus.
       Application.runInBackground = true;
}

    public void OnApplicationQuit()
    {
        // Restores the size cached in Awake, but always windowed, whatever the original mode was.
        Screen.SetResolution(m_originalScreenWidth, m_originalScreenHeight, false);
    }

    // Use this for initialization
    public void Start()
	{
	}
	
	// Called when the component is enabled.
	public void OnEnable()
	{
	}
	
	// Called when the component is disabled.
	public void OnDisable()
	{
	}
	
	// Update is called once per frame
	public void Update()
	{
      if (Input.GetKeyDown(KeyCode.Escape))
      {
         // Ignored when running inside the Unity editor.
         Application.Quit();
      }
	}
	#endregion

	#region Getters/setters
	private List <Lineup.Character> characters
	{
		get { return m_characters; }
	}
	#endregion
}
