/*
 * Holds a toggle key, a list of canvas groups and a showing flag that starts true.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIHider : MonoBehaviour
{
    #region Fields
    [Header("Settings")]
    [SerializeField]
    private KeyCode toggleKey;

    private readonly List<CanvasGroup> canvasGroups = new List<CanvasGroup>();
    private bool isShowing = true;
    #endregion //Fields
}
