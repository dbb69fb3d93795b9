/*
 * Base behaviour for tutorial overlay elements. Init caches the NGUI camera, the main camera and
 * the UI root scale, then finds a locator transform by name for the chosen locator type.
 * Subclasses call TrackLocator to place themselves relative to that locator, so Init must run
 * first. World positions reach UI space through ConvertWorldToUI, and the two Parse methods turn
 * normalized strings into the enums.
 */
using UnityEngine;

public abstract class TutorialVisualElement : MonoBehaviour
{
    public enum Type
    {
        /// <summary>
        /// ParseType returns NONE for any string it does not recognise.
        /// </summary>
        NONE = -1,
        GENERIC,
        TEXT_BOX,
        CLICK_INDICATOR,
        ARROW,
        HIGHLIGHT,
        BLOCKER
    }

    public enum LocatorType
    {
        WORLD,
        UI,
        MAP
    }

    protected Camera m_uiCamera;

    protected Camera m_worldCamera;

    /// <summary>
    /// Scale of the UI camera's parent, used to undo root scaling when world points are converted
    /// into local UI coordinates.
    /// </summary>
    protected Vector3 m_uiRootScale;

    protected Transform m_locator;

    public virtual void Init(TutorialVisualElementProperties props, bool animateEnter)
    {
        m_uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
        m_worldCamera = Camera.main;
        m_uiRootScale = m_uiCamera.transform.parent.localScale;
        // Cleared first so that a repeated Init that finds no match leaves no stale locator
        // behind.
        m_locator = null;
        if (props != null && !string.IsNullOrEmpty(props.locatorName))
        {
            switch (props.locatorType)
            {
                case LocatorType.WORLD:
                    GameObject gameObject = GameObject.Find(props.locatorName);
                    if (gameObject != null)
                    {
                        m_locator = gameObject.GetComponent<Transform>();
                    }
                    break;
                case LocatorType.UI:
                    // The current screen is searched first, then the whole UI camera hierarchy if
                    // nothing matches there.
                    m_locator = MenuManager.Instance.GetCurrentScreen().transform.FindTransform(props.locatorName, false);
                    if (m_locator == null)
                    {
                        m_locator = m_uiCamera.transform.FindTransform(props.locatorName, false);
                    }
                    break;
                case LocatorType.MAP:
                    // The region map is searched before the UI hierarchy, so a map name wins over
                    // a UI name.
                    m_locator = RegionMap.Instance.transform.FindTransform(props.locatorName, false);
                    if (m_locator == null)
                    {
                        m_locator = m_uiCamera.transform.FindTransform(props.locatorName, false);
                    }
                    break;
            }
        }
    }

    public virtual void Show()
    {
        base.gameObject.SetActive(value: true);
    }

    public virtual void Hide()
    {
        base.gameObject.SetActive(value: false);
    }

    public abstract void AnimateEnter(float progress);

    public abstract void AnimateExit(float progress);

    public abstract void AnimateShow();

    public abstract Type type { get; }

    protected virtual void TrackLocator(Vector3 offset, Quaternion rotation, LocatorType locatorType)
    {
        if (m_locator != null)
        {
            // World locators are projected into UI coordinates. UI and map locators already share
            // the UI space, so their world position is copied and the offset is added in local
            // space.
            if (locatorType == LocatorType.WORLD)
            {
                base.transform.localPosition = offset + ConvertWorldToUI(m_locator.transform.position);
            }
            else
            {
                base.transform.position = m_locator.transform.position;
                base.transform.localPosition += offset;
            }
            // The locator's world rotation is combined with the requested rotation.
            base.transform.localRotation = m_locator.rotation * rotation;
        }
        else
        {
            // Without a locator, the offset and rotation apply directly in parent space.
            base.transform.localPosition = offset;
            base.transform.localRotation = rotation;
        }
    }

    protected Vector3 ConvertWorldToUI(Vector3 worldPoint)
    {
        if (m_uiCamera != null && m_worldCamera != null)
        {
            Vector3 position = m_worldCamera.WorldToScreenPoint(worldPoint);
            position = m_uiCamera.ScreenToWorldPoint(position);
            // For example, with a root scale of 0.002, an x of 0.5 becomes 250 in local units.
            // Setting z to zero keeps the element on the UI plane.
            position.x /= m_uiRootScale.x;
            position.y /= m_uiRootScale.y;
            position.z = 0f;
            return position;
        }
        // Without either camera there is no projection, so the origin is returned.
        return Vector3.zero;
    }

    public static Type ParseType(string s)
    {
        switch (s.NormalizedString())
        {
            case "generic":
                return Type.GENERIC;
            case "textbox":
                return Type.TEXT_BOX;
            case "clickindicator":
                return Type.CLICK_INDICATOR;
            case "arrow":
                return Type.ARROW;
            case "highlight":
                return Type.HIGHLIGHT;
            case "blocker":
                return Type.BLOCKER;
            default:
                return Type.NONE;
        }
    }

    public static LocatorType ParseLocatorType(string s)
    {
        switch (s.NormalizedString())
        {
            case "ui":
                return LocatorType.UI;
            case "world":
                return LocatorType.WORLD;
            case "map":
                return LocatorType.MAP;
            default:
                // Unknown strings fall back to UI rather than failing.
                return LocatorType.UI;
        }
    }
}
