/*
 * Base for a settings page that builds its rows from prefabs passed to Initialize, then lets the
 * subclass's OnInitialize add buttons, toggles and copy labels as children. Each widget is stored
 * by key so SetWidgetActive can show or hide it later. Toggles add a refresh closure to a shared
 * callback, and UpdateState, run whenever the page is enabled, re-reads every toggle's value and
 * then calls the OnUpdateState hook. Initialize must run before any Add call, since the prefabs
 * are unset until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class SettingsPage : MonoBehaviour
{
    /// <summary>
    /// Keyed by title key, or by the given key for copy labels; Add throws on a duplicate, so keys
    /// must be unique per page.
    /// </summary>
    private readonly Dictionary<string, GameObject> widgets = new Dictionary<string, GameObject>();

    protected AbstractFSM fsm;

    private SettingsToggle simpleTogglePrefab;
    private SettingsToggle steeringTogglePrefab;
    private SettingsButton buttonPrefab;
    private SettingsCopyLabel copyLabelPrefab;

    /// <summary>
    /// Multicast delegate that gains one refresh closure per toggle.
    /// </summary>
    private Action onUpdateCallback;

    public void Initialize(AbstractFSM fsm, SettingsToggle simpleTogglePrefab, SettingsToggle steeringTogglePrefab, SettingsButton buttonPrefab, SettingsCopyLabel copyLabelPrefab)
    {
        this.fsm = fsm;

        this.simpleTogglePrefab = simpleTogglePrefab;
        this.steeringTogglePrefab = steeringTogglePrefab;
        this.buttonPrefab = buttonPrefab;
        this.copyLabelPrefab = copyLabelPrefab;

        // Runs after the prefabs are assigned because the subclass's Add calls instantiate them.
        OnInitialize();
    }

    protected abstract void OnInitialize();
    protected virtual void OnUpdateState() { }

    protected void SetWidgetActive(string key, bool active)
    {
        // Unknown keys are ignored without error.
        if (!widgets.TryGetValue(key, out var widget))
        {
            return;
        }

        widget.SetActive(active);
    }

    protected void AddButton(string titleKey, Action onClicked)
    {
        var button = Instantiate(buttonPrefab, transform);
        button.SetTitleKey(titleKey);
        button.OnClick += onClicked;

        widgets.Add(titleKey, button.gameObject);
    }

    protected void AddToggle(string titleKey, Func<bool> getValue, Action<bool> setValue)
    {
        AddToggle(simpleTogglePrefab, titleKey, getValue, setValue);
    }

    protected void AddSteeringToggle(string titleKey, Func<bool> getValue, Action<bool> setValue)
    {
        AddToggle(steeringTogglePrefab, titleKey, getValue, setValue);
    }

    protected void AddCopyLabel(string key, string text, string clipboardText)
    {
        var copyLabel = Instantiate(copyLabelPrefab, transform);
        copyLabel.SetLabelText(text, clipboardText);
        widgets.Add(key, copyLabel.gameObject);
    }

    protected void UpdateState()
    {
        onUpdateCallback?.Invoke();
        OnUpdateState();
    }

    /// <summary>
    /// Runs each time the page becomes active, so toggles show values that changed while it was
    /// hidden.
    /// </summary>
    private void OnEnable()
    {
        UpdateState();
    }

    private void AddToggle(SettingsToggle prefab, string titleKey, Func<bool> getValue, Action<bool> setValue)
    {
        var toggle = Instantiate(prefab, transform);

        toggle.SetTitleKey(titleKey);
        toggle.OnToggled += setValue;

        // The closure captures this toggle and getter; passing true twice makes the refresh
        // instant and forced, so visuals are reapplied even when the value is unchanged.
        onUpdateCallback += () => toggle.SetOn(getValue(), true, true);
        widgets.Add(titleKey, toggle.gameObject);
    }
}
