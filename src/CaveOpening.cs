/*
 * Marks an entrance on a SurvivalPart that leads to another stage. It forwards the child
 * CaveOpeningTrigger's plane-enter event as its own OnEnter event and passes itself, so listeners
 * know which opening was used. Assigning TargetStage recolours every CaveOpeningLighting beneath
 * it with the cave entrance colour from the target stage's theme. Start repeats the recolouring
 * once, for a stage assigned in the Inspector before play.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(SurvivalPart))]
public class CaveOpening : MonoBehaviour
{
    [SerializeField] private Transform nextLevelPartLocator;
    [SerializeField] private SurvivalStage targetStage;
    [SerializeField] private SurvivalPart preferredTargetPart;
    
    public event Action<CaveOpening> OnEnter;
    
    public Transform NextLevelPartLocator
    {
        get
        {
            return nextLevelPartLocator;
        }
    }

    public SurvivalPart SurvivalLevelPart
    {
        get
        {
            // Looked up on each access instead of cached; RequireComponent keeps the component
            // present on this object.
            return GetComponent<SurvivalPart>();
        }
    }
    
    public SurvivalPart PreferredTargetPart
    {
        get
        {
            return preferredTargetPart;
        }
    }

    public SurvivalStage TargetStage
    {
        get
        {
            return targetStage;
        }

        set
        {
            targetStage = value;
            UpdateLighting();
        }
    }

    /// <summary>
    /// Found in Start, inactive children included. Start assumes one exists, while OnDestroy checks
    /// for null before unsubscribing.
    /// </summary>
    private CaveOpeningTrigger caveOpeningTrigger;
    
    private void Start()
    {
        caveOpeningTrigger = GetComponentInChildren<CaveOpeningTrigger>(true);
        caveOpeningTrigger.OnPlaneEnter += OnCaveEnterTriggerPlaneEnter;

        if (TargetStage != null)
        {
            UpdateLighting();
        }
    }
    
    private void OnDestroy()
    {
        if (caveOpeningTrigger != null)
        {
            caveOpeningTrigger.OnPlaneEnter -= OnCaveEnterTriggerPlaneEnter;
        }
    }

    private void OnCaveEnterTriggerPlaneEnter()
    {
        if (OnEnter != null)
        {
            OnEnter(this);
        }
    }

    /// <summary>
    /// Leaves the lights as they are when there is no target stage or its theme is null.
    /// </summary>
    private void UpdateLighting()
    {
        if (TargetStage == null)
        {
            return;
        }

        Theme theme = TargetStage.Theme;
        
        if(theme == null)
        {
            return;
        }
        
        CaveOpeningLighting[] caveOpeningLighting = GetComponentsInChildren<CaveOpeningLighting>(true);

        foreach (CaveOpeningLighting caveLighting in caveOpeningLighting)
        {
            caveLighting.SetColor(theme.CaveEntranceColor);
        }
    }
}
