using System;
using UnityEngine;

public class EnterScreen : AbstractScreen<EnterScreen>
{
    #region Properties

    public event Action OnContinue;

    #endregion

    #region Fields

    [SerializeField] AudioSource continueSound;
    [SerializeField] GameObject continueVisual;

    #endregion

    #region Methods

    #region Unity

    #region AbstractScreen
    protected override void OnInitialize()
    {
    }

    public void SetContinueVisible(bool visible)
    {
        continueVisual.SetActive(visible);
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
        SetContinueVisible(true);
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Triggers on every frame in which any touch is active, so a held touch keeps raising
    /// OnContinue and playing the sound until the screen hides.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.Space) || InputHelper.GetTouches().Count > 0 || Input.GetMouseButtonDown(0))
        {
            Audio.PlaySound(continueSound);
            if (OnContinue != null)
                OnContinue();
        }
    }
    #endregion

    #endregion

    #endregion
}
