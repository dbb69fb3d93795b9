/*
 * Shows one required evolution material as an icon and a held/needed count, with a check icon when
 * the inventory holds enough. Create instantiates the prefab under a parent, adds this component
 * and binds its child widgets through Init, which must run before Show can set them. Show stores
 * the id and amount, then hides the element when either is missing or no definition exists for the
 * id.
 */
using UnityEngine;

[SelectionBase]
public class EvolutionScreenRequiredMaterial : MonoBehaviour {
	// Constants
	private static readonly Color32 INSUFFICIENT_COUNT_COLOR = new Color32(191, 36, 41, 255);

	// Exposed members
	private const string PREFAB_PATH = "Prefabs/UI/General/EvolutionScreenRequiredMaterial";
	public static EvolutionScreenRequiredMaterial Create(Transform parent) {
		// Create a new prefab instance and attach the controller component
		GameObject newInstance = GameObject.Instantiate<GameObject>(
			Utils.GetResource(PREFAB_PATH, true) as GameObject
		);

		// Attach to the parent transform
		newInstance.transform.parent = parent;
		newInstance.transform.localPosition = Vector3.zero;
		newInstance.transform.localScale = Vector3.one;

		// Attach the script
		EvolutionScreenRequiredMaterial ret = newInstance.AddComponent<EvolutionScreenRequiredMaterial>();
		ret.Init();

		// Done!
		return ret;
	}

	public void Show(string id, int amount) {
		// Store params
		m_id = id;
		m_amount = amount;
		// Id and amount are stored before this check, so the id and amount properties report the
		// last request even when the element ends up hidden.
		if(string.IsNullOrEmpty(id) || amount <= 0) {
			gameObject.SetActive(false);
			return;
		}

		// Check data
		EvolutionMaterialProperties definition = EvolutionMaterialManager.Instance.GetProperties(id);
		if(definition == null) {
			gameObject.SetActive(false);
			return;
		}

		// All good!
		gameObject.SetActive(true);

		// is sufficient?
		bool isSufficientCount = Profile.Instance.inventory.GetAmount(id) >= amount;

		// Icon
		if(!string.IsNullOrEmpty(definition.menuImage)) {
			// With no menu image the icon keeps whatever sprite it already had.
			m_icon.spriteName = definition.menuImage;
		}

		// Amount label
		if(isSufficientCount) {
			m_amountLabel.text = string.Format("{0}/{1}", Profile.Instance.inventory.GetAmount(id), amount);	// Ej. 3/10
		} else {
			// The bracketed hex and "[-]" are label color markup, so with 3 held of 10 needed only
			// the 3 shows in the insufficient color.
			m_amountLabel.text = string.Format("[{0}]{1}[-]/{2}", Utils.ColorToHex(INSUFFICIENT_COUNT_COLOR), Profile.Instance.inventory.GetAmount(id), amount);	// Ej. <color>3</color>/10
		}

		// Check icon
		m_checkIcon.gameObject.SetActive(isSufficientCount);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public string id {
		get { return m_id; }
	}

	public int amount {
		get { return m_amount; }
	}

	private string m_id;
	private int m_amount;

	// UI
	private UISprite m_icon;
	private UILabel m_amountLabel;
	private UISprite m_checkIcon;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	private void Init() {
		Utils.BindComponent<UISprite>(ref m_icon, "Icon", transform);
		Utils.BindComponent<UISprite>(ref m_checkIcon, "CheckIcon", transform);
		Utils.BindComponent<UILabel>(ref m_amountLabel, "AmountLabel", transform);
	}
}
