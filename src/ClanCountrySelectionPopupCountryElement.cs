/*
 * Shows one country as a selectable button in the clan country picker, created inactive from a
 * prefab. Init stores the country code, binds the button and name label and fills the label, then
 * hides the element until Show supplies a display mode and a click callback. The button is enabled
 * only in NORMAL mode, and each click passes the element and its country code to the callback.
 */
using UnityEngine;

[SelectionBase]
public class ClanCountrySelectionPopupCountryElement : MonoBehaviour
{
	public enum DisplayMode
	{
		NORMAL = 0,
		SELECTED = 1,
	}

	public delegate void ClickCallback(ClanCountrySelectionPopupCountryElement element, string countryCode);

	private const string PREFAB_PATH = "Prefabs/UI/Clans/ClanCountrySelectionPopupCountryElement";

	private ClickCallback m_clickCallback;

	private UIButton m_button;

	private UILabel m_nameLabel;

	private string m_countryCode;

	public string countryCode
	{
		get
		{
			return m_countryCode;
		}
	}

	public static ClanCountrySelectionPopupCountryElement Create(Transform parent, string countryCode)
	{
		GameObject gameObject = Object.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		ClanCountrySelectionPopupCountryElement clanCountrySelectionPopupCountryElement = gameObject.AddComponent<ClanCountrySelectionPopupCountryElement>();
		clanCountrySelectionPopupCountryElement.Init(countryCode);
		return clanCountrySelectionPopupCountryElement;
	}

	private void Init(string countryCode)
	{
		m_countryCode = countryCode;
		Utils.BindComponent(ref m_button, "Button", base.transform);
		Utils.BindComponent(ref m_nameLabel, "NameLabel", base.transform);
		m_button.onClick.Add(new EventDelegate(OnButtonClicked));
		// An empty or null code shows the localized default-location text; any other code shows
		// the country's name in upper case.
		m_nameLabel.text = (string.IsNullOrEmpty(m_countryCode) ? StringManager.Instance.GetString("CLAN_DEFAULT_LOCATION") : CountryManager.Instance.GetName(m_countryCode).ToUpper());
		base.gameObject.SetActive(false);
	}

	public void SetDisplayMode(DisplayMode displayMode)
	{
		// A SELECTED entry gets a disabled button, so the current choice cannot be picked again.
		m_button.isEnabled = displayMode == DisplayMode.NORMAL;
	}

	public void Show(DisplayMode mode, ClickCallback clickCallback)
	{
		// The callback is replaced on every Show, so the most recent caller receives clicks.
		m_clickCallback = clickCallback;
		SetDisplayMode(mode);
		base.gameObject.SetActive(true);
	}

	private void OnButtonClicked()
	{
		if (m_clickCallback != null)
		{
			m_clickCallback(this, m_countryCode);
		}
	}
}
