/*
 * Shows the pickup table of the wave open in LevelEditor as a fixed row of eight element widgets.
 * Refresh copies each pickup's id and probability into the element with the same index and blanks
 * the rest. Whenever an element reports a change, the wave's pickup list is rebuilt from all eight
 * elements. The clear and copy buttons edit the list directly after pushing an undo entry. Show
 * and Hide add and remove the onChanged subscription.
 */
using UnityEngine;
using System.Collections.Generic;

//----------------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------------
public class LevelEditorTabPickups : MenuTab
{
    //------------------------------------------------------------------------------------------------
    const int PICKUP_ELEMENTS = 8;
    LevelEditorPickupElement[] m_pickupElements;

    //------------------------------------------------------------------------------------------------
    public LevelEditorTabPickups()
    {
    }

    //------------------------------------------------------------------------------------------------
    public override void Init()
    {
        m_pickupElements = new LevelEditorPickupElement[PICKUP_ELEMENTS];
        for (int i = 0; i < m_pickupElements.Length; i++)
        {
            // Slot i binds the child named "Pickup" plus i in two digits, so slot 3 binds
            // "Pickup03"; each element then gets its index and the shared change callback.
            Utils.BindComponent(ref m_pickupElements[i], string.Format("Pickup{0:00}", i), transform);
            m_pickupElements[i].Init(i, OnPickupElementChanged);
        }

        UIInput[] inputs = GetComponentsInChildren<UIInput>(true);
        foreach (UIInput input in inputs)
        {
            input.gameObject.AddComponent<SubmitOnDeselect>();
        }
    }

    //------------------------------------------------------------------------------------------------
    public override void Show(string param = null)
    {
        Refresh();
        LevelEditor.Instance.onChanged += OnLevelEditorChanged;
        gameObject.SetActive(true);
    }

    //------------------------------------------------------------------------------------------------
    public override void Hide()
    {
        LevelEditor.Instance.onChanged -= OnLevelEditorChanged;
        gameObject.SetActive(false);
    }

    //------------------------------------------------------------------------------------------------
    public override void Refresh()
    {
        WaveProperties waveProperties = LevelEditor.Instance.currentWaveProperties;
        for (int i = 0; i < m_pickupElements.Length; i++)
        {
            // Slots past the wave's pickup count are blanked with probability 0, so a wave with 3
            // pickups fills slots 0 to 2 and clears 3 to 7; pickups beyond the eighth are not
            // shown.
            if (waveProperties == null || waveProperties.pickups.Count <= i)
            {
                m_pickupElements[i].id = string.Empty;
                m_pickupElements[i].probability = 0;
            }
            else
            {
                m_pickupElements[i].id = waveProperties.pickups[i].id;
                m_pickupElements[i].probability = waveProperties.pickups[i].probability;
            }
        }
    }

    //------------------------------------------------------------------------------------------------
    public override void OnButtonPressed(string name)
    {
        switch (name)
        {
            case "ClearPickupsButton":
            {
                // PushUndo runs before the list changes, in both button paths.
                LevelEditor.Instance.PushUndo();
                LevelEditor.Instance.currentWaveProperties.pickups.Clear();
                Refresh();
            } break;

            case "CopyPickupsButton":
            {
                // The first wave has no previous wave, so Copy does nothing there.
                if (LevelEditor.Instance.currentWaveIndex > 0)
                {
                    LevelEditor.Instance.PushUndo();
                    LevelEditor.Instance.currentWaveProperties.pickups.Clear();
                    WaveProperties waveProperties = LevelEditor.Instance.currentLevelProperties.waves[LevelEditor.Instance.currentWaveIndex - 1];
                    foreach (WavePickupProperties pickupProperties in waveProperties.pickups)
                    {
                        // Each pickup goes through Clone rather than being added as the same
                        // object, and the current list was cleared first, so the result replaces
                        // rather than merges.
                        LevelEditor.Instance.currentWaveProperties.pickups.Add(pickupProperties.Clone() as WavePickupProperties);
                    }
                    Refresh();
                }
            } break;
        }
    }

    //------------------------------------------------------------------------------------------------
    void OnLevelEditorChanged()
    {
        // While the left mouse button is held, the panel refreshes only during a MOVE drag whose
        // rectangle has grown beyond 0.05; with the button up, every change refreshes.
        if (!Input.GetMouseButton(0) || (LevelEditor.Instance.dragMode == LevelEditor.DragMode.MOVE && LevelEditor.Instance.dragRect.size.magnitude > 0.05f))
        {
            Refresh();
        }
    }

    //------------------------------------------------------------------------------------------------
    void OnPickupElementChanged(LevelEditorPickupElement element, int index, string id, float probability)
    {
        WaveProperties waveProperties = LevelEditor.Instance.currentWaveProperties;
        if (waveProperties != null && m_pickupElements != null)
        {
            // The handler ignores its arguments and rebuilds the whole list from the eight
            // widgets, blank slots included, so after any edit the wave holds exactly eight pickup
            // entries, with no undo entry pushed.
            waveProperties.pickups = new List<WavePickupProperties>();

            for (int i = 0; i < m_pickupElements.Length; i++)
            {
                waveProperties.pickups.Add(new WavePickupProperties(m_pickupElements[i].id, m_pickupElements[i].probability));
            }
        }
    }
}
