// Stand-in for NGUI: UISprite, a widget showing a sprite of an atlas by name. Nothing is drawn.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] protected string m_spriteName;

	public string spriteName
	{
		get { return m_spriteName; }
		set { m_spriteName = value; }
	}
}
