/*
 * Edits the level-wide settings of the level open in LevelEditor: wave paging, arena, stamina
 * cost, enemy damage and hit-point modifiers, free revive and power rating threshold. Init binds
 * the child widgets and hooks their change or submit events to handlers that write straight into
 * LevelEditor.Instance.currentLevelProperties. Refresh copies those values back into the widgets.
 * Show subscribes Refresh to the editor's onChanged event and Hide unsubscribes it. The wave
 * buttons go through LevelEditor.Load rather than touching the properties directly.
 */
using UnityEngine;
using System.Collections.Generic;

//----------------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------------
public class LevelEditorTabLevel : MenuTab
{
    //------------------------------------------------------------------------------------------------
    UILabel m_waveValueLabel;
    UIButton m_waveNextButton;
    UIButton m_wavePrevButton;
    UIPopupList m_arenaPopupList;
    UIInput m_staminaCostInput;
    UIToggle m_canReviveToggle;
    UIInput m_enemyDamageInput;
    UIInput m_enemyHPInput;
    UIInput m_powerRatingThresholdInput;

    //------------------------------------------------------------------------------------------------
    public LevelEditorTabLevel()
    {
    }

    //------------------------------------------------------------------------------------------------
    public override void Init()
    {
        // Each field is bound from a child of this transform found under the given name; Refresh
        // and every handler below dereference these fields, so Init has to run before Show.
        Utils.BindComponent(ref m_waveValueLabel, "WaveValue", transform);
        Utils.BindComponent(ref m_waveNextButton, "WaveNextButton", transform);
        Utils.BindComponent(ref m_wavePrevButton, "WavePrevButton", transform);
        Utils.BindComponent(ref m_arenaPopupList, "ArenaPopupList", transform);
        Utils.BindComponent(ref m_staminaCostInput, "StaminaInput", transform);
        Utils.BindComponent(ref m_canReviveToggle, "CanReviveToggle", transform);
        Utils.BindComponent(ref m_enemyDamageInput, "EnemyDamageInput", transform);
        Utils.BindComponent(ref m_enemyHPInput, "EnemyHPInput", transform);
        Utils.BindComponent(ref m_powerRatingThresholdInput, "PowerRatingThresholdInput", transform);

        m_arenaPopupList.Clear();
        // Copying the ids into a new list lets Sort reorder them without changing ArenaManager's
        // own collection; the default string comparer makes the popup alphabetical whatever order
        // the manager holds.
        List<string> sortedArenaIDs = new List<string>(ArenaManager.Instance.ids);
        sortedArenaIDs.Sort();
        m_arenaPopupList.items = sortedArenaIDs;
        m_arenaPopupList.onChange.Add(new EventDelegate(delegate() { OnArenaChanged(); }));

        // The numeric inputs commit only through onSubmit, so text still being typed never reaches
        // the level properties.
        m_staminaCostInput.onSubmit.Add(new EventDelegate(delegate() { OnStaminaCostSubmit(); }));
        m_enemyDamageInput.onSubmit.Add(new EventDelegate(delegate() { OnEnemyDamageSubmit(); }));
        m_enemyHPInput.onSubmit.Add(new EventDelegate(delegate() { OnEnemyHPSubmit(); }));
        m_canReviveToggle.onChange.Add(new EventDelegate(delegate() { OnCanReviveChanged(); }));
        m_powerRatingThresholdInput.onSubmit.Add(new EventDelegate(delegate() { OnPowerRatingThresholdChanged(); }));

        // Passing true includes inactive children, so every UIInput under this tab, hidden or not
        // and the bound ones included, gets a SubmitOnDeselect component.
        UIInput[] inputs = GetComponentsInChildren<UIInput>(true);
        foreach (UIInput input in inputs)
        {
            input.gameObject.AddComponent<SubmitOnDeselect>();
        }
    }

    //------------------------------------------------------------------------------------------------
    public override void Show(string param = null)
    {
        // Show and Hide are meant to alternate: each Show adds one onChanged subscription and each
        // Hide removes one, and while the tab is hidden its widgets are not refreshed.
        LevelEditor.Instance.onChanged += OnLevelEditorChanged;
        Refresh();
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
        // The wave counter is 1-based: index 0 of a level with 3 waves reads "1/3".
        m_waveValueLabel.text = string.Format("{0}/{1}", LevelEditor.Instance.currentWaveIndex + 1, LevelEditor.Instance.currentLevelProperties.waves.Length);
        // Next is turned off on the last wave and Prev on the first, so with 3 waves index 2
        // allows only Prev, and a single wave turns both off.
        m_waveNextButton.enabled = LevelEditor.Instance.currentWaveIndex < LevelEditor.Instance.currentLevelProperties.waves.Length - 1;
        m_wavePrevButton.enabled = LevelEditor.Instance.currentWaveIndex > 0;
        m_arenaPopupList.value = LevelEditor.Instance.currentLevelProperties.arena;
        m_staminaCostInput.value = LevelEditor.Instance.currentLevelProperties.staminaCost.ToString();
        // The two modifiers and the threshold are shown with two decimals, so 1.5 appears as
        // "1.50".
        m_enemyDamageInput.value = string.Format("{0:0.00}", LevelEditor.Instance.currentLevelProperties.enemyDamageModifier);
        m_enemyHPInput.value = string.Format("{0:0.00}", LevelEditor.Instance.currentLevelProperties.enemyHitPointsModifier);
        m_canReviveToggle.value = LevelEditor.Instance.currentLevelProperties.freeRevive;
        m_powerRatingThresholdInput.value = string.Format("{0:0.00}", LevelEditor.Instance.currentLevelProperties.powerRatingThreshold);
    }

    //------------------------------------------------------------------------------------------------
    void OnLevelEditorChanged()
    {
        Refresh();
    }

    //------------------------------------------------------------------------------------------------
    public override void OnButtonPressed(string name)
    {
        switch (name)
        {
            case "WavePrevButton":
            {
                // Wave paging reloads the same mode, region and level at a neighbouring index and
                // Load clears the undo stack, so paging is not an undoable edit.
                LevelEditor.Instance.Load(LevelEditor.Instance.currentMode,
                    LevelEditor.Instance.currentRegionID,
                    LevelEditor.Instance.currentLevelID,
                    LevelEditor.Instance.currentWaveIndex - 1, false, true);
            } break;

            // Same reload as Prev with the index one higher; Refresh turns this button off on the
            // last wave.
            case "WaveNextButton":
            {
                LevelEditor.Instance.Load(LevelEditor.Instance.currentMode,
                    LevelEditor.Instance.currentRegionID,
                    LevelEditor.Instance.currentLevelID,
                    LevelEditor.Instance.currentWaveIndex + 1, false, true);
            } break;

            case "WaveAddButton":
            {
                if (LevelEditor.Instance.currentLevelProperties != null)
                {
                    // Always add new waves to the end
                    List<WaveProperties> waves = new List<WaveProperties>(LevelEditor.Instance.currentLevelProperties.waves);
                    // The waves array has a fixed length, so it is copied into a list, a default
                    // WaveProperties is appended, and a new array is written back.
                    waves.Add(new WaveProperties());
                    LevelEditor.Instance.currentLevelProperties.waves = waves.ToArray();
                    // Reloading at the new last index opens the added wave: a level with 3 waves
                    // grows to 4 and index 3 is loaded.
                    LevelEditor.Instance.Load(LevelEditor.Instance.currentMode,
                        LevelEditor.Instance.currentRegionID,
                        LevelEditor.Instance.currentLevelID,
                        LevelEditor.Instance.currentLevelProperties.waves.Length - 1, false, true);
                }

            } break;
        }
    }

    //------------------------------------------------------------------------------------------------
    void OnArenaChanged()
    {
        // The arena id is written straight into the level properties, with no undo entry.
        LevelEditor.Instance.currentLevelProperties.arena = m_arenaPopupList.value;
    }

    //------------------------------------------------------------------------------------------------
    void OnStaminaCostSubmit()
    {
        // Focus is dropped before parsing, so the field loses its caret whether or not the text is
        // valid.
        m_staminaCostInput.RemoveFocus();
        try
        {
            // int.Parse throws on empty, non-numeric or out-of-range text; the empty catch then
            // leaves staminaCost unchanged and the field showing the rejected text.
            int stamina = int.Parse(m_staminaCostInput.value);
            // Negative costs clamp to 0, and writing the stored value back normalises the text, so
            // "-5" becomes "0" and "007" becomes "7".
            LevelEditor.Instance.currentLevelProperties.staminaCost = Mathf.Max(0, stamina);
            m_staminaCostInput.value = LevelEditor.Instance.currentLevelProperties.staminaCost.ToString();
        }
        catch { }
    }

    //------------------------------------------------------------------------------------------------
    void OnEnemyDamageSubmit()
    {
        m_enemyDamageInput.RemoveFocus();
        try
        {
            float damageModifier = float.Parse(m_enemyDamageInput.value);
            // Negative modifiers clamp to 0, so "-0.5" is stored as 0 and shown as "0.00";
            // unparsable text is dropped by the catch as with stamina.
            LevelEditor.Instance.currentLevelProperties.enemyDamageModifier = Mathf.Max(0, damageModifier);
            m_enemyDamageInput.value = string.Format("{0:0.00}", LevelEditor.Instance.currentLevelProperties.enemyDamageModifier);
        }
        catch { }
    }

    //------------------------------------------------------------------------------------------------
    void OnEnemyHPSubmit()
    {
        m_enemyHPInput.RemoveFocus();
        try
        {
            float hpModifier = float.Parse(m_enemyHPInput.value);
            LevelEditor.Instance.currentLevelProperties.enemyHitPointsModifier = Mathf.Max(0, hpModifier);
            m_enemyHPInput.value = string.Format("{0:0.00}", LevelEditor.Instance.currentLevelProperties.enemyHitPointsModifier);
        }
        catch { }
    }

    //------------------------------------------------------------------------------------------------
    void OnPowerRatingThresholdChanged()
    {
        m_powerRatingThresholdInput.RemoveFocus();
        try
        {
            float threshold = float.Parse(m_powerRatingThresholdInput.value);
            LevelEditor.Instance.currentLevelProperties.powerRatingThreshold = Mathf.Max(0, threshold);
            // After submit the field uses one decimal, so 12.34 is stored as 12.34 but shown as
            // "12.3" until the next Refresh formats it with two.
            m_powerRatingThresholdInput.value = string.Format("{0:0.0}", LevelEditor.Instance.currentLevelProperties.powerRatingThreshold);
        }
        catch { }
    }

    //------------------------------------------------------------------------------------------------
    void OnCanReviveChanged()
    {
        // The toggle state is copied directly into freeRevive, with no undo entry.
        LevelEditor.Instance.currentLevelProperties.freeRevive = m_canReviveToggle.value;
    }
}
