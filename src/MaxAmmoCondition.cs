/*
 * Stage condition that checks every frame whether the first WaterTank found holds at most maxAmmo,
 * so CanContinue can turn false again.
 */
using UnityEngine;

public class MaxAmmoCondition : SurvivalStageBehaviour
{
    [SerializeField] private int maxAmmo;

    private WaterTank waterTank;

    protected override void Initialize()
    {
        waterTank = FindObjectOfType<WaterTank>();
    }

    protected override void Deinitialize()
    {

    }

    private void Update()
    {
        CanContinue = waterTank.AmmoCount <= maxAmmo;
    }
}
