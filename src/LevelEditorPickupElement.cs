using UnityEngine;
using System.Collections.Generic;

public class LevelEditorPickupElement : MonoBehaviour
{
    /// <summary>
    /// Placeholder entry shown in the popup; the id getter reports it as an empty string.
    /// </summary>
    public const string EMPTY_ID = "<NO PICKUP>";

    public delegate void ChangedCallback(LevelEditorPickupElement element, int index, string id, float probability);

    private ChangedCallback m_callback;             /* Callback so the level editor knows stuff has changed. */
    private int m_index;                            /* Index in the enemy's properties, so the editor knows what we're messing with. */
    private UIPopupList m_idPopupList;              /* Dropdown for the pickup ID. */
    private UIInput m_probabilityInput;             /* Input for setting the probability. */
    /// <summary>
    /// Set only by OnIDChanged, so it stays null until the popup first reports a change.
    /// </summary>
    private string m_selectedPickup;                /* If "none" is selected, we can't attach callbacks (IT'S A GENERIC POPUP LIST RUN FOR YOUR LIVES), so just keep this thang. */
    /// <summary>
    /// While true, programmatic popup changes update the state but do not call the callback.
    /// </summary>
    private bool m_ignoreChange;                    /* Stupid popups and their auto-set reactions MERCILESSLY FIRING OFF EVENTS FFFFUUUU. */

    /* Init. */
    public void Init(int index, ChangedCallback callback)
    {
        /* Store reference to the level editor (or whatever this thing is) and my index. */
        m_callback = callback;
        m_index = index;

        // Set before filling and assigning the popup so the initial value does not notify the
        // parent.
        m_ignoreChange = true;

        /* Bind UI elements. */
        m_idPopupList = base.GetComponentsInChildren<UIPopupList>(true)[0];
        if (base.GetComponentsInChildren<UIInput>(true) != null && base.GetComponentsInChildren<UIInput>(true).Length > 0)
        {
            m_probabilityInput = base.GetComponentsInChildren<UIInput>(true)[0];
        }
        else
        {
            m_probabilityInput = null;
        }

        /* Fill popup with IDs. */
        m_idPopupList.Clear();
        List<string> ids = new List<string>(PickupManager.Instance.ids);
        ids.Sort();

        // The empty entry is always listed first, ahead of the sorted ids.
        m_idPopupList.AddItem(EMPTY_ID);
        foreach (string id in ids)
        {
            m_idPopupList.AddItem(id);
        }

        /* Attach delegates. Probability gets auto-saved. */
        m_idPopupList.onChange.Add(new EventDelegate(OnIDChanged));
        // Assigning the value after the delegate is attached fires OnIDChanged, which sets the
        // selected pickup while notification is suppressed.
        m_idPopupList.value = EMPTY_ID;
        if (m_probabilityInput != null)
        {
            m_probabilityInput.onSubmit.Add(new EventDelegate(OnProbabilitySubmit));
        }

        m_ignoreChange = false;
    }

    /* Getters and setters. */
    public string id
    {
        get
        {
            return m_selectedPickup == EMPTY_ID ? string.Empty : m_selectedPickup;
        }
        
        set
        {
            /* Attempt to choose the right entry. */
            m_ignoreChange = true;

            // Null and empty both show the placeholder and reset the probability to 0.00.
            if (string.IsNullOrEmpty(value))
            {
                /* Display empty id. */
                m_idPopupList.value = EMPTY_ID;

                /* Disable the input. */
                if (m_probabilityInput != null)
                {
                    m_probabilityInput.enabled = false;
                    m_probabilityInput.value = "0.00";
                }
            }
            else
            {
                /* Display the specified ID. */
                m_idPopupList.value = value;

                /* Enable the input. */
                if (m_probabilityInput != null)
                {
                    m_probabilityInput.enabled = true;
                }
            }

            m_ignoreChange = false;
        }
    }

    public float probability
    {
        get
        {
            if (m_probabilityInput != null)
            {
                float probability = 0f;
                // Text that does not parse yields 0.
                float.TryParse(m_probabilityInput.value, out probability);
                return probability;
            }

            return 0f;
        }

        set
        {
            if (m_probabilityInput != null)
            {
                // Clamped to 0 to 1 and shown with two decimals, e.g. 1.237 becomes "1.00".
                m_probabilityInput.value = string.Format("{0:0.00}", Mathf.Clamp01(value));
            }
        }
    }

    /* Called when probability entry is submitted. */
    private void OnProbabilitySubmit()
    {
        if (m_probabilityInput == null)
            return;

        m_probabilityInput.RemoveFocus();

        try
        {
            // Text that does not parse is left unchanged, and the parent then receives 0 through
            // the probability getter.
            float probTemp = float.Parse(m_probabilityInput.value);
            m_probabilityInput.value = string.Format("{0:0.00}", Mathf.Clamp01(probTemp));     /* Clean up the number. */
        }
        catch { }

        /* Notify the parent. */
        if (m_callback != null)
        {
            m_callback(this, m_index, id, probability);
        }
    }

    /* Called when the identifier gets changed. */
    private void OnIDChanged()
    {
        m_selectedPickup = m_idPopupList.value;

        /* Enable and disable probability input considering the this element is now "empty". */
        if (m_probabilityInput != null)
        {
            // The input is disabled while the placeholder is chosen.
            m_probabilityInput.enabled = m_idPopupList.value == EMPTY_ID ? false : true;
        }

        /* Notify the parent. */
        if (m_callback != null && !m_ignoreChange)
        {
            m_callback(this, m_index, id, probability);
        }
    }

    private void Update()
    {
    }
}
