using System.Collections;
using System.Runtime.Serialization;
using GILES;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements the Triggered Method. Holds a selected <see cref="GameObject"/> and notifies the connected actions.
/// </summary>
public class GameObjectAction : ActionObject, ISerializable
{
    /// <summary>
    /// GameObjectPreview on the Spawn-Marker.
    /// </summary>
    public GameObjectPreview gop;

    /// <summary>
    /// location of the tools object to toggle after gameObject selection.
    /// </summary>
    public string canvasSelectorName = "Canvas_selector";


    /// <summary>
    /// Given GameObject
    /// </summary>
    [SerializeField]
    private GameObject selectedGO;
    
    /// <summary>
    /// The Canvas Selector Object. Found by name.
    /// </summary>
    private GameObject canvasSelector;

    public string selectedHash = "";

    /// <summary>
    /// Sets the given <paramref name="go"/> to the GameObjecttPreview to indicate the object.
    /// </summary>
    /// <param name="go"></param>
    public void SetGameObject(GameObject go)
    {
        if (go == null)
        {
            return;
        }

        // Checked before the asset is replaced. A preview that already had an asset is
        // reinitialised, and a fresh one is initialised.
        bool hadPrevious = gop.asset != null;
        
        gop.asset = go;
        if (!gop.enabled)
        {
            gop.enabled = true;
        }

        if (hadPrevious)
        {
            gop.ReInitialize();
        }
        else
        {
            gop.Initialize(false);
        }

        selectedGO = go;
        RenameObject rnObj = go.GetComponent<RenameObject>();
        // A RenameObject with a non-empty NewName overrides the GameObject name shown on the node.
        string objectName = rnObj
            ? string.IsNullOrEmpty(rnObj.NewName)
                ? go.name
                : rnObj.NewName
            : go.name;
        GetComponentInChildren<ObjectDroppedEvent>().NameText.text = objectName;
        
        // trigger self to notify the end of selection process
        Triggered("");
        // trigger output next to notify the other actions to load the object
        Controller.Instance.Trigger(GetOutputs()[0]);
    }

    /// <summary>
    /// Tries to Set the GameObject. Fixes a Bug with first connecting and only then selecting the object. Waits until loading has finished.
    /// </summary>
    /// <param name="hash">The hash the ActionObject is looking for.</param>
    public IEnumerator SetGameObjectJob(string hash)
    {
        // An existing selectedHash is kept. The lookup below still uses the hash argument.
        if (selectedHash == "")
        {
            selectedHash = hash;
        }
        
        // Waits at least one frame, then until LoadingManager finishes, so the hash lookup can see
        // objects spawned by the load.
        yield return new WaitForEndOfFrame();
        while (LoadingManager.instance.isLoading)
        {
            yield return new WaitForEndOfFrame();
        }
        
        SetGameObject(hash);
    }
    
    /// <summary>
    /// Sets the given gameObject to the GameObjecttPreview to indicate the object.
    /// </summary>
    /// <param name="hash"></param>
    public void SetGameObject(string hash)
    {
        // An empty hash means nothing is selected, so the preview is left untouched.
        if (hash == "")
        {
            return;
        }

        bool hadPrevious = gop.asset != null;

        GameObject found = HashingManager.instance.GetGOFromHash(hash);

        // A hash that resolves to nothing leaves the preview, selectedGO and the name text as they
        // were.
        if (found == null)
        {
            return;
        }

        gop.asset = found;
        
        if (!gop.enabled)
        {
            gop.enabled = true;
        }
        
        if (hadPrevious)
        {
            gop.ReInitialize();
        }
        else
        {
            gop.Initialize(false);
        }
        
        selectedGO = gop.asset;
        
        // Unlike the GameObject overload, this shows the plain object name and ignores
        // RenameObject.
        GetComponentInChildren<ObjectDroppedEvent>().NameText.text = gop.asset.name;

        // trigger self to notify the end of selection process
        Triggered("");
        // trigger output next to notify the other actions to load the object
        Controller.Instance.Trigger(GetOutputs()[0]);
    }

    /// <summary>
    /// Used by the Selection-Tool to set a new GameObject to the GameObjectPreview.
    /// </summary>
    public void SetSelectedGO()
    {
        SetGameObject(pb_Selection.activeGameObject);
        
        // Reverses TriggerSelection: hides the selector canvas, shows this node's canvas again and
        // removes the listener so later clicks do not call this method.
        canvasSelector.GetComponent<Canvas>().enabled = false;
        GetComponentInParent<Canvas>().enabled = true;
        canvasSelector.GetComponentInChildren<Button>().onClick.RemoveListener(SetSelectedGO);
        
        pb_Selection.Clear();
    }

    /// <summary>
    /// Triggers the additional selection tool into play to show to the user to select a new GameObject.
    /// </summary>
    public void TriggerSelection()
    {
        // The selector is looked up by name once and then cached.
        if (!canvasSelector)
        {
            canvasSelector = GameObject.Find(canvasSelectorName);
        }
        if (!canvasSelector)
        {
            Debug.LogError($"{canvasSelectorName} not found!");
            return;
        }
        
        GetComponentInParent<Canvas>().enabled = false;
        // SetSelectedGO removes this listener again after a selection is made.
        canvasSelector.GetComponentInChildren<Button>().onClick.AddListener(SetSelectedGO);
        canvasSelector.GetComponent<Canvas>().enabled = true;

        pb_SelectionHandle.instance.SetTool(Tool.None);
    }

    /// <summary>
    /// Returns the given <see cref="GameObject"/>.
    /// </summary>
    [CanBeNull]
    public GameObject GetGameObject()
    {
        // A missing reference is restored from selectedHash. With an empty hash this returns null.
        if (selectedGO == null)
        {
            SetGameObject(selectedHash);
        }
        return selectedGO;
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);

        // GetGameObject may reload the object from selectedHash before it is stored.
        info.AddValue("selectedGO", GetGameObject(), typeof(GameObject));

        // save the hash as well, if there is one
        try
        {
            // only save from selection
            if (string.IsNullOrEmpty(selectedHash))
            {
                // With no stored hash, the hash comes from the object's HashHolder. If that
                // throws, the outer catch leaves the entry out.
                info.AddValue("selectedGOHash", selectedGO.GetComponent<HashHolder>().Hash, typeof(string));
            }
            // if object is spawned on setup, selectedHash!=""
            // try to save hash if not 
            else
            {
                try
                {
                    // With a stored hash, the HashHolder value is preferred and selectedHash is
                    // the fallback.
                    info.AddValue("selectedGOHash", selectedGO.GetComponent<HashHolder>().Hash, typeof(string));
                }
                catch (System.Exception)
                {
                    info.AddValue("selectedGOHash", selectedHash, typeof(string));
                }
            }
        }
        catch (System.Exception)
        {
            // ignored
        }
    }

    public GameObjectAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        selectedGO = (GameObject) info.GetValue("selectedGO", typeof(GameObject));
        
        // load hash if it exists
        foreach (SerializationEntry field in info)
        {
            // Data saved without a hash still loads, and selectedHash then keeps its default.
            if (field.Name == "selectedGOHash")
            {
                selectedHash = info.GetString("selectedGOHash");
                return;
            }
        }
    }
    
}
