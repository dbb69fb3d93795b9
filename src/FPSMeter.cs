/*
 * Measures frames per second on demand. StartRecording starts a coroutine that, every half second,
 * divides the frames rendered by the real seconds elapsed and stores the rounded rate for
 * currentFps. EndRecording stops the coroutine and zeroes the rate. The first instance becomes
 * Instance, and later ones destroy their game object.
 */
using UnityEngine;
using System.Collections;

public class FPSMeter : MonoBehaviour {

	private const float CHECK_FREQUENCY = 0.5f;
	private int m_currentFps;
	private bool m_working;
	private Coroutine m_calculateRoutine;

	private static FPSMeter m_instance = null;
	public static FPSMeter Instance { get { return m_instance; } }

	public void Awake()
	{
		if(m_instance == null)
		{
			m_instance = this;
		}
		else
		{
			DestroyImmediate(gameObject);
		}
		
		m_currentFps = 0;
	}

	public void StartRecording()
	{
		m_currentFps = 0;
		m_working = true;
		m_calculateRoutine = StartCoroutine(Calculate());
	}

	public void EndRecording()
	{
		m_currentFps = 0;
		m_working = false;
		if (m_calculateRoutine != null)
		{
			StopCoroutine(m_calculateRoutine);
			m_calculateRoutine = null;
		}
	}

	private IEnumerator Calculate()
	{
		while(true)
		{
			int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;
			yield return new WaitForSeconds(CHECK_FREQUENCY);
			// The wait runs on scaled time, but the rate uses real time. Example: 30 frames over
			// 0.5 real seconds gives 60.
			float timeSpan = Time.realtimeSinceStartup - lastTime;
			int frameCount = Time.frameCount - lastFrameCount;
			
			m_currentFps = Mathf.RoundToInt(frameCount / timeSpan);
		}
	}

	public int currentFps
	{
		get { return m_currentFps; }
	}

	public bool working
	{
		get { return m_working; }
	}
}
