/*
 * Writes renderQueue into each child renderer's shared material, inactive children included, on
 * Start and, when setInUpdate is set, every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ManualRenderQueue : MonoBehaviour {

	public int renderQueue;
	public bool setInUpdate;

	void Start () 
	{
		Execute ();
	}

	void Update () 
	{
		if (setInUpdate) 
		{
			Execute ();
		}
	}

	[ContextMenu ("Execute")]
	void Execute()
	{
		foreach (Renderer render in GetComponentsInChildren<Renderer>(true) )
		{
			render.sharedMaterial.renderQueue = renderQueue;
		}
	}
}
