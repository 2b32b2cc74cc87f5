/*
 * On the entry screen, a Space key press, a new touch or a left mouse click plays continueSound
 * and raises OnContinue. Update runs the base update first.
 */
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

    bool wasTouching;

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
    /// Triggers on the frame in which a touch begins, so a held touch raises
    /// OnContinue and plays the sound only once.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // wasTouching is updated every frame, even without a trigger, so lifting and touching
        // again counts as a new touch.
        bool touching = InputHelper.GetTouches().Count > 0;
        bool touchBegan = touching && !wasTouching;
        wasTouching = touching;

        // The three inputs are joined with OR, so a frame matching several of them still plays the
        // sound and raises OnContinue once.
        if (Input.GetKeyDown(KeyCode.Space) || touchBegan || Input.GetMouseButtonDown(0))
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
