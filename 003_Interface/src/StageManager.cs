/*
 * Counts parts per stage and advances CurrentStage once a stage's parts are finished, then
 * notifies subscribers with the new stage number. Subscribers are held in a list through custom
 * event accessors, so a handler added twice runs twice.
 */
using System.Collections.Generic;
using UnityEngine;
using GILES;

public class StageManager : pb_MonoBehaviourSingleton<StageManager>
{
    readonly List<StageOnStageChanged> OnStageChangedHandlers = new List<StageOnStageChanged>();
    public int CurrentStage = 1;
    public event StageOnStageChanged OnStageChanged
    {
        add{OnStageChangedHandlers.Add(value);}
        remove{OnStageChangedHandlers.Remove(value);}
    }
    
    List<int> partsPerStage = new List<int>(6);

    public delegate void StageOnStageChanged(int stage);

    void Start()
    {
        // Six zeroed slots map stages 1 to 6 onto indexes 0 to 5. A stage above 6 throws
        // ArgumentOutOfRangeException from the list indexer.
        partsPerStage.Add(0);
        partsPerStage.Add(0);
        partsPerStage.Add(0);
        partsPerStage.Add(0);
        partsPerStage.Add(0);
        partsPerStage.Add(0);
    }
    public void AddPartToStage(int stage)
    {
        if (stage < 1)
        {
            return;
        }
        partsPerStage[stage-1]++;
    }
    public void FinishCurrentStage()
    {
        // A count above 1 is only decremented; at 1 or 0 the stage ends. For a stage with 3 parts,
        // the first calls leave 2, then 1, and the third call advances the stage.
        if (partsPerStage[CurrentStage - 1] > 1)
        {
            partsPerStage[CurrentStage-1]--;
            return;
        }
        CurrentStage++;
        Debug.Log("Entering stage " + CurrentStage);
        OnNextStage();
    }
    void OnNextStage()
    {
        try
        {
            // Handlers run in the order they were added, over a copy so a handler may add or remove
            // handlers. A throwing handler only logs a warning, and the rest still run.
            foreach (StageOnStageChanged onStageChanged in OnStageChangedHandlers.ToArray())
            {
                try
                {
                    onStageChanged(CurrentStage);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Failed Current Event OnStageChangedHandlers - " + e.Message);
                }
            }
        }
        catch (System.Exception e1)
        {
            Debug.LogError("Failed Events OnStageChangedHandlers - " + e1.Message);
        }
    }
}
