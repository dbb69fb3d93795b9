// Stand-in for NGUI: UITexture, a widget showing a texture. Nothing is drawn.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField] protected Texture m_texture;
	[SerializeField] protected Rect m_rect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		get { return m_texture; }
		set { m_texture = value; }
	}

	public Rect uvRect
	{
		get { return m_rect; }
		set { m_rect = value; }
	}

	/// <summary>Takes the texture's size (its uv part) as the widget's size.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex != null)
		{
			int w = Mathf.RoundToInt(tex.width * m_rect.width);
			int h = Mathf.RoundToInt(tex.height * m_rect.height);
			if (w > 0 && h > 0)
			{
				SetDimensions(w, h);
			}
		}
	}
}
