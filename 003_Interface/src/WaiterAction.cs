/*
 * A node action that waits until each of its inputs has been triggered, then fires its first
 * output and clears all flags. InputEnded adds or removes input objects to match the number in an
 * input field, then resizes the node. Only the input count is saved; a restored node rebuilds its
 * inputs through InputEnded and skips the base Start.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization;
using System.Collections.Generic;

public class WaiterAction : ActionObject, ISerializable
{
    public InputField inputCount;
    public GameObject inputParent;
    public GameObject inputPrefab;
    List<GameObject> inputs;

    // Input name and bool triggered
    Dictionary<string, bool> inputStatus;

    /// <summary>
    /// Set only by the serialization constructor. Zero means a new node.
    /// </summary>
    internal int savedInputCount;
        
    public override void Start()
    {
        // When the node is deserialized
        if (savedInputCount != 0)
        {
            if (inputs == null) inputs = new List<GameObject>();
            if (inputStatus == null) inputStatus = new Dictionary<string, bool>();
            InputEnded();
            return;
        }
        
        base.Start();

        inputs = new List<GameObject>();

        inputStatus = new Dictionary<string, bool>();
    }

    void Awake()
    {
        action = GetType().Name;
    }

    public override void Triggered(string id)
    {
        base.Triggered(id);

        // The indexer adds an unknown id as true rather than throwing.
        inputStatus[id] = true;

        // Fires once no input is still false. For example, with 3 inputs this happens on the third
        // distinct trigger, and Reset then clears all flags.
        if (inputStatus.Where(i => i.Value == false).Count() == 0)
        {
            TriggerOutput(outPuts[0].name);
            Reset();
        }
    }

    public void InputEnded()
    {
        // int.Parse throws if the field text is not a whole number.
        if (inputs.Count != int.Parse(inputCount.text))
        {
            // Walks down from the last input to the new count. Going from 5 to 3 calls RemoveInput
            // for indices 4 and 3.
            for (int i = inputs.Count - 1; i > int.Parse(inputCount.text) - 1; i--)
            {
                inputStatus.Remove(inputs[i].name);
                RemoveInput(inputs[i].name);
            }

            // Each new input copies the sprite of the scene object named "CHelper_in" and starts
            // untriggered.
            for (int i = inputs.Count; i < int.Parse(inputCount.text); i++)
            {
                GameObject newInput = Instantiate(inputPrefab, inputParent.transform);
                Image img = GameObject.Find("CHelper_in").GetComponent<Image>();
                newInput.GetComponent<Image>().sprite = img.sprite;
                inputs.Add(newInput);
                AddInput(newInput);

                inputStatus.Add(newInput.name, false);
            }
       }

        // Height grows 55 per input above a 200 minimum. Two inputs give max(200, 210) = 210.
        GetComponent<RectTransform>().sizeDelta = new Vector2(200, Mathf.Max(200, 100 + inputs.Count * 55));

        inPuts = inputs;
    }

    public override void Reset()
    {
        base.Reset();

        // Copies the keys first so the dictionary is not changed while its keys are being
        // enumerated.
        foreach (string key in inputStatus.Keys.ToList())
        {
            inputStatus[key] = false;
        }
    }

    public WaiterAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        savedInputCount = info.GetInt32("inputCount");
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // Saves the current input count, which the constructor reads back into savedInputCount.
        info.AddValue("inputCount", inputs.Count, typeof(int));
    }
}
