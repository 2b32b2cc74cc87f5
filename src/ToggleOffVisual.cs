/*
 * Keeps the visual object active exactly while the toggle is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleOffVisual : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private GameObject visual;

    private void Awake()
    {
        toggle.onValueChanged.AddListener((isOn) =>
        {
            visual.SetActive(!isOn);
        });
    }
    /// <summary>
    /// Sets the starting state, since the listener only reacts to later changes.
    /// </summary>
    private void OnEnable()
    {
        visual.SetActive(!toggle.isOn);
    }
}
