/*
 * Runs a node-graph editor in which each node is an ActionObject keyed by its GameObject name, and
 * each connection links an output port id to an input port id. Nodes are created from prefabs, and
 * connections are drawn through LineDrawer and kept in a dictionary keyed by connection id. At run
 * time, Trigger turns a fired output port into OnTrigger calls for every input port wired to it. A
 * saved graph comes back as a second Controller built by the serialization constructor, which
 * LoadControllerFromJSON uses as a template to rebuild fresh nodes, ports and lines. Clicking a
 * node puts scene objects into the state that the position, move and weld nodes upstream of it
 * would leave them in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GILES;
using GILES.Interface;
using Newtonsoft.Json;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Both dictionaries are created in Awake, so any member that reads them fails with a
/// NullReferenceException if it runs before this component has awoken.
/// </summary>
public class Controller : MonoBehaviour, ISerializable {
    public GameObject UIParent;
    public GameObject prefab;

    /// <summary>
    /// The order of this list matters: add-node dropdown entry i creates actionPrefabs[i - 1],
    /// OnStageManagerToggle uses entry 0, and loading picks prefabs by the runtime type of their
    /// ActionObject.
    /// </summary>
    [ReorderableList]
    public List<GameObject> actionPrefabs;

    /// <summary>
    /// True while a saved graph is being rebuilt; during that time AddAction skips the
    /// one-start-action rule, so a saved start node can be recreated.
    /// </summary>
    [HideInInspector] public bool isLoading;
    /// <summary>
    /// Keyed by connection id. Each value's fromId is an output port name and its toId is an input
    /// port name, not node ids.
    /// </summary>
    private Dictionary<string, Connection> connections;
    /// <summary>
    /// Keyed by the node GameObject's name, which AddAction sets to a fresh GUID, so that name is
    /// the action id every other method takes.
    /// </summary>
    private Dictionary<string, ActionObject> actions;

    public GraphicRaycaster m_Raycaster;
    private PointerEventData m_PointerEventData;
    public EventSystem m_EventSystem;

    /// <summary>
    /// Set in Awake, so whichever Controller awakes last is the one other code reaches.
    /// </summary>
    public static Controller Instance { get; private set; }

    public Dropdown AddNodeDropdown;
    public CanvasGroup StageWindow;
    /// <summary>
    /// Set by a right-click inside the stage window and consumed by the next AddAction, which then
    /// places the node at rightClickPos instead of the screen centre.
    /// </summary>
    private bool rightClickMenu;

    /// <summary>
    /// Raised by Trigger once per connection leaving the fired port, passing the input port id at
    /// the other end.
    /// </summary>
    public event TriggerHandler OnTrigger;

    /// <summary>
    /// The key names "connections" and "actions" must match those read by the serialization
    /// constructor, or a saved graph will not load.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context) {
        info.AddValue("connections", connections);
        info.AddValue("actions", actions, typeof(ActionObject));
    }

    //Controls if a scene can only have one start action
    public bool onlyOneStartAction = true;
    /// <summary>
    /// Holds the action id of the node on which the pending connection started. StartConnection
    /// sets it and EndConnection reads it to check input types, so EndConnection with arguments
    /// must follow a StartConnection.
    /// </summary>
    private string currentOutput = "";

    //pos for right click menu
    private Vector3 rightClickPos = Vector3.zero;

    /// <summary>
    /// ClickedOn returns early when it receives this same value again. Loading sets it from the
    /// StartAction's action field, so a matching click right after a load does nothing.
    /// </summary>
    string lastClickedOn = "";

    /// <summary>
    /// Builds a Controller that carries only the two saved dictionaries. LoadJson then hands it to
    /// the live instance as the template to copy from.
    /// </summary>
    public Controller(SerializationInfo info, StreamingContext context) {
        connections = (Dictionary<string, Connection>) info.GetValue("connections", typeof(Dictionary<string, Connection>));
        actions = (Dictionary<string, ActionObject>) info.GetValue("actions", typeof(Dictionary<string, ActionObject>));
    }

    public void LoadJson(Controller controller) {
        try {
            // A template with no actions starts no rebuild. An exception thrown here, such as from
            // a missing actions dictionary, is swallowed, leaving the current graph untouched.
            if(controller.actions.Count != 0) {
                StartCoroutine(LoadControllerFromJSON(controller));
            }
        } catch (Exception) {

        }
    }

    /// <summary>
    /// Rebuilds the graph in two passes. First it creates one new node per saved node and records
    /// how old node ids and old port ids map to new ones. Then it replays every saved connection
    /// through StartConnection and EndConnection using those maps, deletes the leftover objects
    /// that carry old ids as names, and destroys the template.
    /// </summary>
    public IEnumerator LoadControllerFromJSON(Controller controller) {
        isLoading = true;
        //create instances to write in actions
        Dictionary<string, string> loadID = new Dictionary<string, string>();
        // loadID maps each saved action id to the id of the node created for it.
        // translationTableInOutputs maps each saved port id to the name of the matching port on
        // the new node, so saved connections can be redrawn between new ports.
        Dictionary<string, string> translationTableInOutputs = new Dictionary<string, string>();

        foreach(var _loadedActionObjects in controller.actions) {

            foreach(var _actionPrefab in actionPrefabs) {

                // A new node is built only when a prefab's ActionObject has exactly the same
                // runtime type as the saved node. Prefab slots that are empty or lack an
                // ActionObject are passed over.
                if(_actionPrefab && _actionPrefab.GetComponent<ActionObject>()) {

                    if(_loadedActionObjects.Value.GetType() == _actionPrefab.GetComponent<ActionObject>().GetType()) {
                        // isLoading is true here, so AddAction cannot refuse a StartAction prefab,
                        // and the node it adds is taken as the last entry of actions.
                        AddAction(_actionPrefab);

                        var _buildActionObject = actions.Last().Value;
                        var _foundExistingObj = GameObject.Find(_loadedActionObjects.Key);
                        // An object in the scene that already carries the saved id as its name is
                        // used only for its position. It is destroyed below when it has no
                        // ActionObject; otherwise the cleanup after the connections pass removes
                        // it.
                        var _isScript = _foundExistingObj ? _foundExistingObj.GetComponent<ActionObject>() : null;

                        if(_foundExistingObj && !_isScript) {
                            Destroy(_foundExistingObj);
                        }

                        // Copies the saved position before the old object goes away. Destroy is
                        // deferred to the end of the frame, so the transform can still be read
                        // here. Without an old object the node keeps its default position.
                        if(_foundExistingObj) {
                            _buildActionObject.transform.localPosition = _foundExistingObj.transform.localPosition;
                        }

                        //init function calls
                        (_buildActionObject as WaiterAction)?.Start();
                        // Runs the node's start-up now instead of waiting for Unity to call Start,
                        // so that setup is done before the saved values below are written into it.
                        _buildActionObject.Start();

                        // Pairs the saved action id with the new node's GUID. The connections pass
                        // looks up nodes through this map.
                        loadID.Add(_loadedActionObjects.Key, actions.Last().Key);

                        if(_buildActionObject is WaiterAction) {

                            // A WaiterAction's number of inputs comes from savedInputCount. The
                            // count is applied and InputEnded is called before the port table
                            // below is built, and inPuts is refilled from inIDs so it holds the
                            // ports that exist after that change.
                            var _newCount = (_loadedActionObjects.Value as WaiterAction).savedInputCount;
                            (_buildActionObject as WaiterAction).savedInputCount = _newCount;
                            (_buildActionObject as WaiterAction).inputCount.text = _newCount.ToString();
                            (_buildActionObject as WaiterAction).InputEnded();

                            _buildActionObject.inPuts.Clear();
                            foreach(var pair in (_buildActionObject as WaiterAction).inIDs) {
                                _buildActionObject.inPuts.Add(pair.Value);
                            }
                        }

                        //Restore configuration per type
                        if(_buildActionObject is GameObjectAction) {
                            // The object selection is restored by a coroutine, so it may finish
                            // after this method has moved on to the following lines and frames.
                            StartCoroutine((_buildActionObject as GameObjectAction).SetGameObjectJob((_loadedActionObjects.Value as GameObjectAction).selectedHash));
                        }
                        if(_buildActionObject is CheckAction) {
                            StartCoroutine((_buildActionObject as CheckAction).SetGameObjectJob((_loadedActionObjects.Value as CheckAction).selectedHash));
                            (_buildActionObject as CheckAction).timeToWatch = (_loadedActionObjects.Value as CheckAction).timeToWatch;
                        }
                        if(_buildActionObject is ShowHideAction) {
                            StartCoroutine((_buildActionObject as ShowHideAction).SetGameObjectJob((_loadedActionObjects.Value as ShowHideAction).selectedHash));
                            (_buildActionObject as ShowHideAction).Show = (_loadedActionObjects.Value as ShowHideAction).Show;
                        }
                        if(_buildActionObject is PositionAction) {
                            (_buildActionObject as PositionAction).targetPosition = (_loadedActionObjects.Value as PositionAction).targetPosition;
                            (_buildActionObject as PositionAction).targetRotation = (_loadedActionObjects.Value as PositionAction).targetRotation;
                            (_buildActionObject as PositionAction).tolerance = (_loadedActionObjects.Value as PositionAction).tolerance;
                            (_buildActionObject as PositionAction).RefreshTargetDisplay();
                        }
                        if(_buildActionObject is ToolAction) {
                            (_buildActionObject as ToolAction).targetPosition = (_loadedActionObjects.Value as ToolAction).targetPosition;
                            (_buildActionObject as ToolAction).targetRotation = (_loadedActionObjects.Value as ToolAction).targetRotation;
                            (_buildActionObject as ToolAction).toolIndex = (_loadedActionObjects.Value as ToolAction).toolIndex;
                            (_buildActionObject as ToolAction).drop.SetValueWithoutNotify((_loadedActionObjects.Value as ToolAction).toolIndex);
                            StartCoroutine((_buildActionObject as ToolAction).SetGameObjectJob((_loadedActionObjects.Value as ToolAction).selectedHash));
                        }
                        if(_buildActionObject is MoveAction) {
                            (_buildActionObject as MoveAction).targetPosition = (_loadedActionObjects.Value as MoveAction).targetPosition;
                            (_buildActionObject as MoveAction).targetRotation = (_loadedActionObjects.Value as MoveAction).targetRotation;
                            (_buildActionObject as MoveAction).RefreshTargetDisplay();
                        }
                        if(_buildActionObject is TriggerAction) {
                            (_buildActionObject as TriggerAction).triggerPosition = (_loadedActionObjects.Value as TriggerAction).triggerPosition;
                            (_buildActionObject as TriggerAction).triggerRotation = (_loadedActionObjects.Value as TriggerAction).triggerRotation;
                            (_buildActionObject as TriggerAction).triggerScale = (_loadedActionObjects.Value as TriggerAction).triggerScale;
                            (_buildActionObject as TriggerAction).showVisuals = (_loadedActionObjects.Value as TriggerAction).showVisuals;
                            (_buildActionObject as TriggerAction).triggerOnce = (_loadedActionObjects.Value as TriggerAction).triggerOnce;
                            (_buildActionObject as TriggerAction).SetTriggerTransformNow();
                        }
                        if(_buildActionObject is LedAction) {
                            (_buildActionObject as LedAction).ledIndex = (_loadedActionObjects.Value as LedAction).ledIndex;
                            (_buildActionObject as LedAction).drop.SetValueWithoutNotify((_loadedActionObjects.Value as LedAction).ledIndex);
                        }
                        if(_buildActionObject is SoundAction) {
                            (_buildActionObject as SoundAction).selectedSound = (_loadedActionObjects.Value as SoundAction).selectedSound;
                            (_buildActionObject as SoundAction).triggerNextOnSoundEnd = (_loadedActionObjects.Value as SoundAction).triggerNextOnSoundEnd;
                        }
                        if(_buildActionObject is QuizAction) {
                            (_buildActionObject as QuizAction).quizName = (_loadedActionObjects.Value as QuizAction).quizName;
                        }
                        if(_buildActionObject is VoiceAction) {
                            (_buildActionObject as VoiceAction).selectedLanguage = (_loadedActionObjects.Value as VoiceAction).selectedLanguage;
                            (_buildActionObject as VoiceAction).textToSpeak = (_loadedActionObjects.Value as VoiceAction).textToSpeak;
                        }
                        if(_buildActionObject is CountdownAction) {
                            (_buildActionObject as CountdownAction).countdown = (_loadedActionObjects.Value as CountdownAction).countdown;
                            try {
                                (_buildActionObject as CountdownAction).time.text = (_loadedActionObjects.Value as CountdownAction).time.text;
                            } catch(Exception) {}
                        }
                        if(_buildActionObject is FinishAction) {
                            (_buildActionObject as FinishAction).FailAfter = (_loadedActionObjects.Value as FinishAction).FailAfter;
                            (_buildActionObject as FinishAction).AlwaysFail = (_loadedActionObjects.Value as FinishAction).AlwaysFail;
                            // Example of the text shown in the time field: failTime 125.5 gives
                            // FloorToInt(2.09) = 2, formatted "02", and 125.5 % 60 = 5.5,
                            // formatted "05.50", so the field shows "02:05.50". Replacing ','
                            // keeps a '.' separator in cultures that format decimals with a comma.
                            float _time = (_loadedActionObjects.Value as FinishAction).failTime;
                            (_buildActionObject as FinishAction).failTime = _time;
                            try {
                                (_buildActionObject as FinishAction).inputTime.text = $"{Mathf.FloorToInt(_time / 60.0f).ToString("D2")}:{(_time % 60.0f).ToString("00.00").Replace(',', '.')}";
                            } catch(Exception) {

                            }
                            try {
                                (_buildActionObject as FinishAction).alwaysFailToggle.isOn = (_loadedActionObjects.Value as FinishAction).AlwaysFail;
                            } catch(Exception) {

                            }

                        }


                        // Ports are matched by position: the z-th input of the new node pairs with
                        // the z-th key of the saved inIDs. For example, saved keys "a","b" and new
                        // inputs named X,Y give a→X and b→Y. The saved node therefore needs at
                        // least as many port ids as the new node has ports, and a port id repeated
                        // across nodes makes Add throw.
                        int z = 0;

                        if(_buildActionObject.inPuts != null) {
                            foreach(var _input in _buildActionObject.inPuts) {
                                translationTableInOutputs.Add(_loadedActionObjects.Value.inIDs.ElementAt(z).Key, _input.name);
                                z++;
                            }
                        }

                        z = 0;

                        if(_buildActionObject.outPuts != null) {
                            foreach(var _output in _buildActionObject.outPuts) {
                                translationTableInOutputs.Add(_loadedActionObjects.Value.outIDs.ElementAt(z).Key, _output.name);
                                z++;
                            }
                        }

                    }
                }

            }


        }

        // The names are misleading. fromIDStart holds new output port names and toIDStart the new
        // ids of the nodes owning them. fromIDEnd holds new input port names and toIDEnd the new
        // ids of their nodes. Index i of all four lists describes one connection.
        List<string> fromIDStart = new List<string>();
        List<string> toIDStart = new List<string>();
        List<string> fromIDEnd = new List<string>();
        List<string> toIDEnd = new List<string>();

        //Connections
        foreach(var _connection in controller.connections) {
            var _conn = _connection.Value;

            // Finds the saved node that owns the connection's from port, checking both its outputs
            // and its inputs, and converts that node's old id to the new id. First throws if no
            // saved node owns the port.
            string fromId = loadID[controller.actions.First(x => x.Value.GetOutputs().Any(y => y.Equals(_conn.fromId)) || x.Value.GetInputs().Any(y => y.Equals(_conn.fromId))).Key];
            string toId = loadID[controller.actions.First(x => x.Value.GetOutputs().Any(y => y.Equals(_conn.toId)) || x.Value.GetInputs().Any(y => y.Equals(_conn.toId))).Key];

            fromIDStart.Add(translationTableInOutputs[_conn.fromId]);
            toIDStart.Add(fromId);

            fromIDEnd.Add(translationTableInOutputs[_conn.toId]);
            toIDEnd.Add(toId);
        }

        // Waiting for the frame end puts one frame between creating the nodes and drawing the
        // lines. Inside the loop, a further frame passes between starting and ending each line.
        yield return new WaitForEndOfFrame();

        for(int i = 0; i < fromIDStart.Count; i++) {
            // Replaying goes through the same path as a user drag, so EndConnection's input-type
            // check and InputAdded both apply, and each line gets a new connection id from
            // LineDrawer.
            StartConnection(fromIDStart[i], toIDStart[i]);
            yield return new WaitForEndOfFrame();
            EndConnection(fromIDEnd[i], toIDEnd[i]);
        }

        //delete old pseudo ActionObjects in Scene, by their old names, then their old ports by id
        foreach(var _oldId in loadID.Keys.Concat(translationTableInOutputs.Keys)) {
            // Removes every scene object still named with an old action or port id.
            // DestroyImmediate is needed because a deferred Destroy would leave the object
            // findable, and this loop would then never end.
            var _old = GameObject.Find(_oldId);
            while(_old){
                DestroyImmediate(GameObject.Find(_oldId));
                _old = GameObject.Find(_oldId);
            }
        }
        // Destroys the template Controller after all its data has been copied.
        Destroy(controller);

        //find start Action
        var foundStart = FindObjectOfType<StartAction>();
        if(foundStart) {
            lastClickedOn = foundStart.action;
        }
        
        // From here on, AddAction enforces the one-start-action rule again.
        isLoading = false;

        // Rebuilds the hierarchy inspector so it reflects the newly created nodes.
        pb_Hierarchy.instance.RebuildInspector();

        yield return null;
    }

    void Awake() {
        Instance = this;
        connections = new Dictionary<string, Connection>();
        actions = new Dictionary<string, ActionObject>();
    }

    void Start() {
        // The add-node menu's first entry is its "+" label: entry i adds actionPrefabs[i - 1], and the
        // menu goes back to the label so the same node type can be chosen again.
        AddNodeDropdown.onValueChanged.AddListener(i => {
            AddAction(actionPrefabs[i - 1]);
            AddNodeDropdown.SetValueWithoutNotify(0);
        });
    }

    /// <summary>
    /// Adds a node from the first prefab. If that prefab is a StartAction and one already exists,
    /// AddAction adds nothing.
    /// </summary>
    public void OnStageManagerToggle() {
        AddAction(actionPrefabs[0]);
    }

    /// <summary>
    /// Creates a node from a prefab and registers it under a new GUID name. It places the node at
    /// the pending right-click point or at the screen centre, then tints it to match the scene's
    /// save button.
    /// </summary>
    public void AddAction(GameObject obj) {
        // With onlyOneStartAction set and no load running, a StartAction prefab is refused
        // whenever any StartAction already exists in the scene.
        if(onlyOneStartAction && !isLoading && obj.GetComponent<StartAction>() && FindObjectOfType<StartAction>()) {
            return;
        }

        GameObject act = Instantiate(obj, UIParent.transform);
        act.name = Guid.NewGuid().ToString();
        // rightClickPos is a world position, so it is written to position. The flag is then
        // cleared so only one node lands at that point.
        if(rightClickMenu) {
            act.transform.position = rightClickPos;
            rightClickMenu = false;
        } else {
            Vector2 pos;
            // Converts the screen centre into UIParent's local space. The null camera matches an
            // overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UIParent.transform as RectTransform, new Vector2(Screen.width / 2, Screen.height / 2), null, out pos);
            act.transform.localPosition = pos;

        }
        // The node is registered before skinning, so a failure in the skin block below still
        // leaves a working, registered node.
        actions.Add(act.name, act.GetComponent<ActionObject>());

        //use skin
        try {
            // Copies colours and sprites from the objects named SaveButton, CHelper_in and
            // CHelper_out. If any is missing, the exception ends the skinning wherever it is and
            // is swallowed, leaving the node partly styled.
            var save = GameObject.Find("SaveButton");
            var bar = act.transform.Find("Window Title Bar");
            if(bar) {
                bar.GetComponent<Image>().color = save.GetComponent<Image>().color;
                bar.GetComponentInChildren<Text>().color = save.GetComponentInChildren<Text>().color;
            }
            var helpIn = GameObject.Find("CHelper_in").GetComponent<Image>();
            var helpOut = GameObject.Find("CHelper_out").GetComponent<Image>();
            foreach(var _input in act.GetComponent<ActionObject>().inPuts) {
                _input.GetComponent<Image>().sprite = helpIn.sprite;
            }
            foreach(var _output in act.GetComponent<ActionObject>().outPuts) {
                _output.GetComponent<Image>().sprite = helpOut.sprite;
            }
            var buttons = act.transform.GetComponentsInChildren<Button>();

            foreach(var button in buttons) {
                // Buttons named "Remove" and buttons without an Image keep their look. The others
                // take the save button's colour.
                if(button && button.name != "Remove" && button.gameObject.GetComponent<Image>()) {
                    //set custom color
                    button.gameObject.GetComponent<Image>().color = save.GetComponent<Image>().color;
                    
                    // Buttons whose sprite name contains "Audio" keep their icon and only take the
                    // colour. All others take the save button's sprite with a multiplier of 3.
                    if(!button.gameObject.GetComponent<Image>().sprite.name.Contains("Audio")) {
                        button.gameObject.GetComponent<Image>().sprite = save.GetComponent<Image>().sprite;
                        button.gameObject.GetComponent<Image>().pixelsPerUnitMultiplier = 3.0f;
                        
                    }

                    if(button.gameObject.GetComponentInChildren<Text>()) {
                        button.gameObject.GetComponentInChildren<Text>().color = save.GetComponentInChildren<Text>().color;
                    }
                    
                }
            }
        } catch(Exception) {

        }
    }

    /// <summary>
    /// Adds a node from the single prefab field with none of the other overload's steps: no
    /// start-action limit, no positioning and no skin.
    /// </summary>
    public void AddAction() {
        GameObject act = Instantiate(prefab, UIParent.transform);
        act.name = Guid.NewGuid().ToString();
        actions.Add(act.name, act.GetComponent<ActionObject>());
    }

    public void ClearAll() {
        // Works on a snapshot because RemoveAction removes entries from actions while the loop
        // runs.
        foreach(var act in actions.ToArray()) {
            RemoveAction(act.Key);
        }
        actions.Clear();
        connections.Clear();
    }

    /// <summary>
    /// Connections that touch the node are removed before the node itself, because
    /// GetConnectionsToObject needs actions[id] to still be present. An unknown id throws
    /// KeyNotFoundException.
    /// </summary>
    public void RemoveAction(string id) {
        foreach(var c in GetConnectionsToObject(id)) {
            RemoveConnection(c);
        }
        DestroyImmediate(actions[id].gameObject);
        actions.Remove(id);
    }

    public void StartConnection(string outputID, string actionID) {
        // outputID is a port name and actionID the key of the node that owns it. LineDrawer starts
        // a line from that port's RectTransform.
        LineDrawer.Instance.StartConnection(actions[actionID].GetOutput(outputID).GetComponent<RectTransform>(), outputID);
        currentOutput = actionID;
    }

    /// <summary>
    /// Finishes the pending line on the given input port. When the target node limits input types,
    /// the source node's runtime type must equal one of the accepted types exactly; a subclass does
    /// not count. A rejected link cancels the line, and an accepted one is stored and reported to
    /// the node through InputAdded.
    /// </summary>
    public void EndConnection(string inputID, string actionID) {
        if(actions[actionID].LimitInputTypes()) {
            List<Type> acceptedTypes = actions[actionID].GetAcceptedInputTypes();
            ActionObject begin = actions[currentOutput].GetComponent<ActionObject>();
            bool isValid = false;
            foreach(var acceptedType in acceptedTypes) {
                if(acceptedType == begin.GetType()) {
                    isValid = true;
                    AddConnection(LineDrawer.Instance.EndConnection(actions[actionID].GetInput(inputID).GetComponent<RectTransform>(), inputID));
                    break;
                }
            }
            if(!isValid) {
                EndConnection();
            } else {
                actions[actionID].InputAdded(inputID);
            }
        } else {
            AddConnection(LineDrawer.Instance.EndConnection(actions[actionID].GetInput(inputID).GetComponent<RectTransform>(), inputID));

            actions[actionID].InputAdded(inputID);
        }
    }

    /// <summary>
    /// Cancels the line being dragged without storing a connection.
    /// </summary>
    public void EndConnection() {
        LineDrawer.Instance.EndConnection();
    }

    public void DragConnection(Vector2 position) {
        LineDrawer.Instance.DragConnection(position);
    }

    /// <summary>
    /// Stores the connection LineDrawer produced, using the line's start and end port ids and the
    /// line id as the connection id.
    /// </summary>
    public void AddConnection(LineObject lineObj) {
        AddConnection(lineObj.startID, lineObj.endID, lineObj.id);
    }

    public void AddConnection(string from, string to, string connection) {
        Connection c = new Connection();
        c.fromId = from;
        c.toId = to;
        c.connectionId = connection;
        // A connection id that is already stored makes Dictionary.Add throw ArgumentException.
        connections.Add(connection, c);
    }

    /// <summary>
    /// Removes the drawn line before the stored entry, so both sides stay in step.
    /// </summary>
    public void RemoveConnection(string connectionId) {
        LineDrawer.Instance.RemoveLine(connectionId);
        connections.Remove(connectionId);
    }

    public void RemoveConnectionByEndPointId(string id) {
        // Removes only the first connection found on that port, whether the port is its start or
        // its end.
        if(HasConnectionByEndpoint(id)) {
            RemoveConnection(connections.Where(x => x.Value.fromId.Equals(id) || x.Value.toId.Equals(id)).First().Value.connectionId);
        }
    }

    public bool HasConnectionByEndpoint(string id) {
        // True when the port is the start or the end of at least one stored connection.
        return connections.Where(x => x.Value.fromId.Equals(id)).Count() +
                connections.Where(x => x.Value.toId.Equals(id)).Count() > 0;
    }

    /// <summary>
    /// Returns the first connection touching the port and throws InvalidOperationException if there
    /// is none, so callers check HasConnectionByEndpoint first.
    /// </summary>
    public Connection GetConnectionByEndPointId(string id) {
        return connections.Where(x => x.Value.fromId.Equals(id) || x.Value.toId.Equals(id)).First().Value;
    }

    public Connection[] GetConnectionsByEndPointId(string id) {
        var output = new List<Connection>();
        connections.Where(x => x.Value.fromId.Equals(id) || x.Value.toId.Equals(id)).ToList().ForEach(x => { output.Add(x.Value); });

        return output.ToArray();
    }

    /// <summary>
    /// Looks up the connection by scanning its keys and throws if the id is absent.
    /// </summary>
    public Connection GetConnectionById(string id) {
        return connections.First(x => x.Key.Equals(id)).Value;
    }

    public List<string> GetConnectionsToObject(string id) {
        List<string> retval = new List<string>();
        foreach(var c in connections) {
            // A connection belongs to the node if it ends on one of the node's inputs or starts on
            // one of its outputs.
            if(actions[id].GetInputs().Contains(c.Value.toId) || actions[id].GetOutputs().Contains(c.Value.fromId)) {
                retval.Add(c.Key);
            }
        }
        return retval;
    }

    /// <summary>
    /// Find all connections that connect towards us
    /// </summary>
    /// <param name="id">id of the action</param>
    /// <returns>List of Connections</returns>
    public List<string> GetInputConnectionsToObject(string id) {
        var retval = new List<string>();
        foreach(var c in connections) {
            if(actions[id].GetInputs().Contains(c.Value.toId)) {
                retval.Add(c.Key);
            }
        }
        return retval;
    }

    /// <summary>
    /// Find all connections that connect away from us
    /// </summary>
    /// <param name="id">id of the action</param>
    /// <returns>List of Connections</returns>
    public List<string> GetOutputConnectionsToObject(string id) {
        var retval = new List<string>();
        foreach(var connection in connections) {
            if(actions[id].GetOutputs().Contains(connection.Value.fromId)) {
                retval.Add(connection.Key);
            }
        }
        return retval;
    }

    /// <summary>
    /// id is an output port name. Each connection starting there raises OnTrigger with its input
    /// port. A port with no connections raises nothing, but with no subscriber, raising the event
    /// throws NullReferenceException.
    /// </summary>
    public void Trigger(string id) {
        foreach(var connection in connections.Where(x => x.Value.fromId.Equals(id))) {
            OnTrigger(connection.Value.toId);
        }
    }

    /// <summary>
    /// Counts only connections that start on the port; ending on it does not count.
    /// </summary>
    public bool HasConnection(string id) {
        return connections.Any(x => x.Value.fromId.Equals(id));
    }

    /// <summary>
    /// Returns the node that owns a port, looking at both outputs and inputs; throws if no node
    /// does.
    /// </summary>
    public ActionObject GetActionByInOut(string id) {
        return actions.Where(x => x.Value.GetOutputs().Any(y => y.Equals(id)) || x.Value.GetInputs().Any(y => y.Equals(id))).First().Value;
    }

    public ActionObject GetActionByIn(string id) {
        return actions.First(x => x.Value.GetInputs().Any(y => y.Equals(id))).Value;
    }

    public ActionObject[] GetActionsByIn(string id) {
        var output = new List<ActionObject>();
        actions.Where(x => x.Value.GetInputs().Any(y => y.Equals(id))).ToList().ForEach(x => { output.Add(x.Value); });

        return output.ToArray();
    }

    public ActionObject GetActionById(string id) {
        return actions[id];
    }

    public void TOJson() {
        Debug.Log(JsonConvert.SerializeObject(actions));
    }

    /// <summary>
    /// Previews the scene as it would stand at the clicked node. Every position, move and weld
    /// action first goes back to its start state, then the ones upstream of the node are applied.
    /// </summary>
    public void ClickedOn(string id) {
        if(lastClickedOn == id) {
            return;
        }
        // The id is recorded before the StartAction check, so a click made while no StartAction
        // exists still blocks a repeat click on the same node.
        lastClickedOn = id;

        if(!FindObjectOfType<StartAction>()) {
            return;
        }

        var validActions = BuildActionList(id);
        // The breadth-first list runs from the clicked node outwards. Reversing it applies the
        // farthest upstream action first. For example, with A→B→C and a click on C, the list
        // [C,B,A] is applied as A, B, C.
        validActions.Reverse();

        var allActions = FindObjectsOfType<ActionObject>();

        //first deactivate all to default states
        foreach(var action in allActions) {
            // Only position, move and weld actions have a start state to restore. Other node types
            // are left unchanged.
            if(action is PositionAction p) {
                p.StartPosition();
            } else if(action is MoveAction m) {
                m.StartPosition();
            } else if(action is WeldAction w) {
                w.RestoreWeld();
            }
        }

        //activate actions
        foreach(ActionObject action in validActions) {
            if(action is MoveAction) {
                (action as MoveAction).FinalPosition();
            }
            if(action is PositionAction) {
                (action as PositionAction).FinalPosition();
            }
            if(action is WeldAction) {
                (action as WeldAction).Reparent();
            }
        }
    }

    /// <summary>
    /// Walks backwards from the clicked node through the actions connected to its inputs, breadth
    /// first, collecting weld, position and move actions. The clicked node is included if it is one
    /// of these types. Each input follows only its first connection, and each node is visited once,
    /// so a cycle ends the walk.
    /// </summary>
    private List<ActionObject> BuildActionList(string id) {
        ActionObject action = GetActionById(id);

        var retval = new List<ActionObject>();

        ActionObject current = action;

        if(current is WeldAction) {
            retval.Add(current);
        }
        if(current is PositionAction) {
            retval.Add(current);
        }
        if(current is MoveAction) {
            retval.Add(current);
        }

        Queue<ActionObject> queue = new Queue<ActionObject>();
        // The clicked node is marked visited before the walk starts, so a loop back to it does not
        // add it again.
        HashSet<ActionObject> visited = new HashSet<ActionObject> { action };
        do {
            // The first pass runs on the clicked node itself with an empty queue, which is why
            // dequeuing waits until the queue holds something.
            if(queue.Count > 0) {
                current = queue.Dequeue();
            }
            //all the inputs
            foreach(var input in current.inPuts) {
                if(HasConnectionByEndpoint(input.name)) {
                    // An input with several connections follows only the first one that
                    // GetConnectionByEndPointId returns.
                    var connectionsConnectedTo = GetConnectionByEndPointId(input.name);
                    var actionConnectedFrom = GetActionByInOut(connectionsConnectedTo.fromId);
                    if(!visited.Add(actionConnectedFrom)) {
                        continue;
                    }

                    if(actionConnectedFrom is WeldAction) {
                        retval.Add(actionConnectedFrom);
                    }
                    if(actionConnectedFrom is PositionAction) {
                        retval.Add(actionConnectedFrom);
                    }
                    if(actionConnectedFrom is MoveAction) {
                        retval.Add(actionConnectedFrom);
                    }

                    queue.Enqueue(actionConnectedFrom);
                }
            }
        } while(queue.Count > 0);

        return retval;
    }
    
    /// <summary>
    /// Mirrors BuildActionList, but walks outputs towards downstream nodes and never adds the
    /// starting node itself. Each output follows only its first connection, and each node is
    /// visited once.
    /// </summary>
    private List<ActionObject> BuildActionListForward(string id) {
        ActionObject action = GetActionById(id);

        var retval = new List<ActionObject>();

        ActionObject current = action;

        Queue<ActionObject> queue = new Queue<ActionObject>();
        HashSet<ActionObject> visited = new HashSet<ActionObject> { action };
        do {
            if(queue.Count > 0) {
                current = queue.Dequeue();
            }
            //all the outputs
            foreach(var output in current.outPuts) {
                if(HasConnectionByEndpoint(output.name)) {
                    var connectionsConnectedTo = GetConnectionByEndPointId(output.name);
                    var actionConnectedFrom = GetActionByInOut(connectionsConnectedTo.toId);
                    if(!visited.Add(actionConnectedFrom)) {
                        continue;
                    }

                    if(actionConnectedFrom is WeldAction) {
                        retval.Add(actionConnectedFrom);
                    }
                    if(actionConnectedFrom is PositionAction) {
                        retval.Add(actionConnectedFrom);
                    }
                    if(actionConnectedFrom is MoveAction) {
                        retval.Add(actionConnectedFrom);
                    }

                    queue.Enqueue(actionConnectedFrom);
                }
            }
        } while(queue.Count > 0);

        return retval;
    }

    /// <summary>
    /// Handles the right-click add menu, but only while the stage window is at least half visible.
    /// </summary>
    void Update() {
        if(StageWindow.alpha < 0.5f) //not open
            return;

        //Detection of RightMouseButton
        if(Input.GetMouseButtonUp(1) && FindObjectOfType<pb_StageManagerButton>().isOn) {
            // A right-button release counts only while the stage manager button is on and the
            // pointer is inside the stage window.
            if(!RectTransformUtility.RectangleContainsScreenPoint((StageWindow).GetComponent<RectTransform>(), Input.mousePosition)) {
                return; //outside StageWindow
            }
            rightClickMenu = true; //event for AddAction
            // Opening the dropdown creates the object named "Dropdown List", which is then moved
            // to the click point.
            AddNodeDropdown.Show();

            //Get Position of RightClick, setDropdown
            GameObject dropdownList = GameObject.Find("Dropdown List");
            if(dropdownList) {
                Vector3 worldPos; 
                //get world position of rightclick
                if(RectTransformUtility.ScreenPointToWorldPointInRectangle(UIParent.transform as RectTransform, Input.mousePosition, null, out worldPos)) {
                    rightClickPos = worldPos;
                    // Shifts the list right by half the dropdown's width from the click point,
                    // while rightClickPos keeps the click point itself for AddAction.
                    dropdownList.transform.position = worldPos + Vector3.right*(AddNodeDropdown.transform as RectTransform).sizeDelta.x/2.0f;
                } else { //Point outside StageWindow
                    // When the click cannot be mapped onto UIParent, the menu is closed and the
                    // pending placement is dropped.
                    AddNodeDropdown.Hide();
                    rightClickMenu = false;
                }
            }
        } else if(rightClickMenu && Input.GetMouseButtonUp(0)) {
            // A left-button release clears a pending right-click placement, so the next node added
            // without a new right-click goes to the screen centre.
            rightClickMenu = false;
        }
        
    }

    /// <summary>
    /// The string is the input port id at the end of a triggered connection.
    /// </summary>
    public delegate void TriggerHandler(string id);
}
