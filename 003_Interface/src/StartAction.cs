/*
 * Start node of the action graph: Play starts every FinishAction timer, marks the conveyor, the
 * user level and the hand statistics as started, then fires the first output.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using GILES;

[Serializable]
public class StartAction : ActionObject
{

#pragma warning disable 0649
    [SerializeField] GameObject buttonImage;
    [SerializeField] GameObject buttonText;
#pragma warning restore 0649
    
    private void Awake()
    {
        // Stores the runtime type name, here StartAction, as the action name.
        action = GetType().Name;
        
    }
    public override void Start()
    {
        base.Start();
        
        // Any exception, such as an unassigned button field or no Button child, is swallowed, and
        // the steps after the failing one are skipped.
        try
        {
            buttonImage.SetActive(true);
            buttonText.SetActive(false);
            var ccb = GetComponentInChildren<Button>().colors;
            ccb.normalColor = Color.clear;
            GetComponentInChildren<Button>().colors = ccb;
        }
        catch (Exception)
        {

        }
    }

    public void Play()
    {
        
        
        Debug.Log("Play");
        foreach (var item in FindObjectsOfType<FinishAction>())
        {
            item.StartTimer();
        }
        ConveyorBeltManager.instance.started = true;
        SavedUser.instance.LevelStarted();
        HandStatistics.instance.StartCollecting(true);
        // The output fires last, after all the started flags are set.
        TriggerOutput(outPuts[0].name);
    }
    

    //Serialization constructor
    public StartAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        // Values are copied onto a new StartAction added to the scene object found by the saved
        // name, not onto this instance.
        StartAction start = GameObject.Find((string)info.GetValue("name", typeof(string))).AddComponent<StartAction>();
        start.acceptInputTypes = (List<TypeReferences.ClassTypeReference>)info.GetValue("acceptInputTypes", typeof(List<TypeReferences.ClassTypeReference>));
        start.inIDs = (Dictionary<string, GameObject>)info.GetValue("inIDs", typeof(Dictionary<string, GameObject>));
        start.outIDs = (Dictionary<string, GameObject>)info.GetValue("outIDs", typeof(Dictionary<string, GameObject>));
        start.transform.localPosition = (Vector3)info.GetValue("localPos", typeof(Vector3));
    }
}
