using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class MenuWWWTexture : MonoBehaviour {
	// Editable
	[SerializeField] private bool m_makePixelPerfect = false;
	[SerializeField] private Texture2D m_spinnerTexture = null;

	// Internal	
	private enum State {
		INITIAL,
		PENDING,
		ERROR,
		DONE
	}
	
	// Invalid texture replaced by our m_spinnerTexture
	const float SPINNER_ROTATION_SPEED = 360f;
	
	// Private
	State m_state;
	private UITexture m_texture;
	private WWW m_request;
	private Texture2D m_downloadedTexture;

	// Saved parameters when texture is invalid
	private Texture m_originalTexture;
	private int m_originalWidth;
	private int m_originalHeight;
	private UIWidget.Pivot m_originalPivot;
	private Quaternion m_originalRotation;

	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	public void Awake() {
		// Get attached texture component
		m_texture = GetComponent<UITexture>();
		
		// Store start state
		SetState(State.INITIAL);
	}
	
	public void Update() {
		switch(m_state) {
			case State.PENDING: {
				// Checked before isDone so a failed request ends in ERROR. PENDING always has a
				// request here, since Download assigns it before calling SetState.
				if(m_request.error != null) {
					SetState(State.ERROR);
					return;
				}
				if(m_request.isDone) {
					// Request is done!
					SetState(State.DONE);
				} else {
					if(m_spinnerTexture != null) {
						// A SPINNER_ROTATION_SPEED of 360 gives one full turn per real-time
						// second, whatever the time scale.
						transform.localRotation = Quaternion.Euler(0, 0, Time.realtimeSinceStartup * SPINNER_ROTATION_SPEED);
					}
				}

			} break;
		}
	}

	//------------------------------------------------------------------------//
	// PUBLIC METHODS														  //
	//------------------------------------------------------------------------//
	public void Download(string url) {
		// A Download during PENDING is ignored. Any other state, DONE and ERROR included, starts a
		// fresh request.
		if(m_state != State.PENDING) {
			m_request = new WWW(url);
			SetState(State.PENDING);
		}
	}

	public bool done {
		get { return m_state == State.DONE; }
	}

	//------------------------------------------------------------------------//
	// OTHER METHODS														  //
	//------------------------------------------------------------------------//
	private void SetState(State state) {
		m_state = state;
		
		switch(m_state) {
			case State.PENDING: {
				
				// Store original parameters
				m_originalTexture = m_texture.mainTexture;
				m_originalWidth = m_texture.width;
				m_originalHeight = m_texture.height;
				m_originalPivot = m_texture.pivot;
				m_originalRotation = transform.localRotation;

				// Replace texture if needed (with (invalid) spinner placeholder, wait for it to download
				if(m_spinnerTexture != null) {
					m_texture.mainTexture = m_spinnerTexture;
					m_texture.pivot = UIWidget.Pivot.Center;
					m_texture.MakePixelPerfect();
				}
			} break;
			
			case State.ERROR: {
				// Set error (fallback) texture
				if(m_spinnerTexture != null) {
					m_texture.mainTexture = m_originalTexture;
					m_texture.width = m_originalWidth;
					m_texture.height = m_originalHeight;
					m_texture.pivot = m_originalPivot;
					transform.localRotation = m_originalRotation;
				}
				m_request.Dispose();
				m_request = null;
			} break;

			case State.DONE: {
				// Request is done!
				Texture2D requestTexture = m_request.texture;
				Texture2D tempTexture = new Texture2D(requestTexture.width, requestTexture.height, TextureFormat.ARGB32, false);
				m_request.LoadImageIntoTexture(tempTexture);
				m_texture.mainTexture = tempTexture;
				// The texture from the previous download is destroyed once the new one is
				// assigned, so only the latest copy is kept.
				if(m_downloadedTexture != null) {
					GameObject.Destroy(m_downloadedTexture);
				}
				m_downloadedTexture = tempTexture;
				if(m_makePixelPerfect) {
					m_texture.MakePixelPerfect();
				} else {
					if(m_spinnerTexture != null) {
						m_texture.width = m_originalWidth;
						m_texture.height = m_originalHeight;
						m_texture.pivot = m_originalPivot;
					}
				}
				transform.localRotation = m_originalRotation;
				// The request's own texture is freed after its pixels have been loaded into
				// tempTexture.
				GameObject.Destroy(requestTexture);
				m_request.Dispose();
				m_request = null;
			} break;
		}
	}
}
