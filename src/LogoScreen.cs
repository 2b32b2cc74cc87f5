/*
 * A screen with two hold buttons that follow interaction points on the Logo singleton. Update
 * moves each button to its screen point every frame, and showing or hiding only toggles the game
 * object.
 */
using UnityEngine;

public class LogoScreen : AbstractScreen<LogoScreen>
{
    [SerializeField]
    private HoldButton noseButton;
    [SerializeField]
    private HoldButton helmetButton;

    /// <summary>
    /// Read-only access to the serialized buttons.
    /// </summary>
    public HoldButton NoseButton
    {
        get
        {
            return noseButton;
        }
    }

    public HoldButton HelmetButton
    {
        get
        {
            return helmetButton;
        }
    }

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();

        // Repositioning every frame keeps both buttons on the logo's interaction points as those
        // points change.
        noseButton.transform.position = SingletonMonoBehaviour<Logo>.Instance.NoseInteractionScreenPoint;
        helmetButton.transform.position = SingletonMonoBehaviour<Logo>.Instance.HelmetInteractionScreenPoint;
    }
}
