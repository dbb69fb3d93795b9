// Stand-in for NGUI: UIRoot, the top of the UI; scales itself so that manualHeight UI units fill the screen's height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	internal int activeHeight
	{
		get { return Mathf.Max(manualHeight, 2); }
	}

	protected virtual void Start()
	{
		UpdateScale();
	}

	protected virtual void Update()
	{
		UpdateScale();
	}

	private void UpdateScale()
	{
		// The UI camera is orthographic with a size of 1, so 2 world units are the screen's height.
		float size = 2f / activeHeight;
		Vector3 ls = transform.localScale;
		if (ls.x != size || ls.y != size || ls.z != size)
		{
			transform.localScale = new Vector3(size, size, size);
		}
	}
}
