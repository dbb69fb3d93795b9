/*
 * Loads a UITexture's image in two stages. Download asks the download manager for a file, and its
 * success callback opens the returned local path with WWW, waiting in LOADING_LOCAL until that
 * finishes. While loading, an optional spinner replaces the image and Update rotates the
 * transform. The widget's texture, size, pivot and rotation are saved on INITIAL in Awake and
 * restored on ERROR or DONE.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class MenuTextureFromHatch : MonoBehaviour {
	// Editable
	[SerializeField] private bool m_makePixelPerfect = false;
	[SerializeField] private Texture2D m_spinnerTexture = null;

	// Internal	
	private enum State {
		INITIAL,
		LOADING_ONLINE,
		LOADING_LOCAL,
		ERROR,
		DONE
	}
	
	// Invalid texture replaced by our m_spinnerTexture
	const float SPINNER_ROTATION_SPEED = -360f;
	
	// Private
	State m_state;
	private UITexture m_texture;
	private WWW m_request;
	private Texture2D m_downloadedTexture;

	private string m_path;
	private string m_bannerPath;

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

	public void OnDestroy() {
		m_texture = null;
	}
	
	public void Update() {
		switch(m_state) {
			case State.LOADING_ONLINE: {
				if(m_spinnerTexture != null) {
					// The angle comes from real time rather than being added up, so -360 gives one
					// full turn per second in the negative direction around Z.
					transform.localRotation = Quaternion.Euler(0, 0, Time.realtimeSinceStartup * SPINNER_ROTATION_SPEED);
				}
			} break;

			case State.LOADING_LOCAL: {
				// The error is checked before isDone, so a failed request ends in ERROR and not
				// DONE.
				if(m_request.error != null) {
					SetState(State.ERROR);
					return;
				}
				if(m_request.isDone) {
					// Request is done!
					SetState(State.DONE);
				} else {
					if(m_spinnerTexture != null) {
						transform.localRotation = Quaternion.Euler(0, 0, Time.realtimeSinceStartup * SPINNER_ROTATION_SPEED);
					}
				}
			} break;
		}
	}

	//------------------------------------------------------------------------//
	// PUBLIC METHODS														  //
	//------------------------------------------------------------------------//
	public void Download(string path) {
		if(string.IsNullOrEmpty(path)) return;
		// A new request is ignored while one is already downloading. If no manager instance
		// exists, nothing happens and the state stays as it was.
		if(m_state != State.LOADING_ONLINE) {
			if (HatchWrapper.HatchFilesDownloadManager.Instance != null) {
				m_path = path;
				HatchWrapper.HatchFilesDownloadManager.Instance.DownloadFile(path, OnGetTextureSuccess, OnGetTextureError, null);
				SetState(State.LOADING_ONLINE);
			}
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
			case State.INITIAL: {
				// Store original parameters
				m_originalTexture = m_texture.mainTexture;
				m_originalWidth = m_texture.width;
				m_originalHeight = m_texture.height;
				m_originalPivot = m_texture.pivot;
				m_originalRotation = transform.localRotation;
			} break;
			case State.LOADING_ONLINE:
			case State.LOADING_LOCAL: {
				// Replace texture if needed (with (invalid) spinner placeholder, wait for it to download
				if(m_spinnerTexture != null && gameObject != null && m_texture != null) {
					m_texture.mainTexture = m_spinnerTexture;
					m_texture.pivot = UIWidget.Pivot.Center;
					m_texture.MakePixelPerfect();
				}
			} break;
			
			case State.ERROR: {
				// Set error (fallback) texture
				if(m_spinnerTexture != null && gameObject != null && m_texture != null) {
					m_texture.mainTexture = m_originalTexture;
					m_texture.width = m_originalWidth;
					m_texture.height = m_originalHeight;
					m_texture.pivot = m_originalPivot;
					transform.localRotation = m_originalRotation;
				}

				// The error can come from the download callback before any WWW exists, so a null
				// request leaves nothing to dispose.
				if(m_request == null) return;

				m_request.Dispose();
				m_request = null;
			} break;

			case State.DONE: {
				Texture2D requestTexture = null;
				if(gameObject != null && m_texture != null && m_request != null) {
					requestTexture = m_request.texture;
					// The pixels go into a newly created ARGB32 texture. The request's own texture
					// is destroyed further down, so only m_downloadedTexture is kept for this
					// widget.
					Texture2D tempTexture = new Texture2D(requestTexture.width, requestTexture.height, TextureFormat.ARGB32, false);
					m_request.LoadImageIntoTexture(tempTexture);
					m_texture.mainTexture = tempTexture;
					// Destroying the earlier download stops repeated Download calls from adding up
					// textures.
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
				}

				if(m_request != null) {
					if(requestTexture != null) {
						GameObject.Destroy(requestTexture);
					}
					m_request.Dispose();
					m_request = null;
				}
			} break;
		}
	}

	private void LoadLocal(string url) {
		if(m_texture == null) return;
		// Skipped while already loading locally, so a second success callback during a local load
		// is dropped.
		if(m_state != State.LOADING_LOCAL) {
			m_request = new WWW(url);
			SetState(State.LOADING_LOCAL);
		}
	}

	private void OnGetTextureSuccess(string fileName, string localPath) {
		// Turns the manager's local path into a file URL so that WWW reads it from disk.
		string localUrl = "file:///" + localPath;
		LoadLocal(localUrl);
	}

	private void OnGetTextureError(string error) {
		SetState(State.ERROR);
	}
}
