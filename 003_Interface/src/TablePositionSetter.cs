/*
 * Stores where the Player object (the table), the start button with its replay point, and the quiz
 * panel are placed, in tableSettings.ini under the persistent data path, and shows or hides the
 * table's visual parts. Start waits for loading and for the Player, then either applies the saved
 * file or writes the current placement as a new one, and only then listens for deselection. The
 * Set...Position methods select an object for editing through pb_Selection; deselecting it undoes
 * the temporary hiding or showing and saves all placements. The file has 19 lines: table position
 * and rotation, the visibility flag, start button local position and rotation, and quiz panel
 * world position and rotation.
 */
using GILES;
using GILES.Interface;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TablePositionSetter : MonoBehaviour
{
    string savePath = "";
    Transform iris;
    /// <summary>
    /// Objects hidden while the table is selected for moving and shown again when it is deselected.
    /// </summary>
    public GameObject[] hide;

    public Transform irisVisual;
    public Transform quizPanel;
    internal bool showTable = true;
    public Toggle visualToggle;

    /// <summary>
    /// Children of irisVisual that were inactive when first scanned; RecursiveJob never toggles
    /// them, and an empty list means the scan has not run yet.
    /// </summary>
    List<GameObject> deactivatedByDefault = new List<GameObject>();
    public GameObject startButton;
    public GameObject replayPoi;

    /// <summary>
    /// Only when true does the saved visibility flag override showTable.
    /// </summary>
    public bool useGlobalIRISSettings = false;

    //Singleton
    public static TablePositionSetter instance;
    private void Awake()
    {
        if (!instance) {
            instance = this;
        }
        else {
            // A second instance removes only this component, not its GameObject.
            Destroy(this);
        }
    }

    

    IEnumerator Start()
    {
        useGlobalIRISSettings = SavedUser.instance.isEditor;

        //Check if file exists and read content
        savePath = Path.Combine(Application.persistentDataPath, "tableSettings.ini");

        //Wait for modal scene
        while (LoadingManager.instance.isLoading) {
            yield return new WaitForSeconds(0.1f);
        }

        GameObject player = GameObject.Find("Player");
        // Polls every 0.1 seconds until an object named Player exists; it becomes the table
        // transform.
        while (!player) {
            yield return new WaitForSeconds(0.1f);
            player = GameObject.Find("Player");
        }

        iris = player.transform;

        
        // The first six lines must exist and parse as floats; the later blocks are applied only
        // when the file is long enough to hold them.
        if (File.Exists(savePath)) 
        {
            string[] lines = File.ReadAllText(savePath).Split('\n');

            //Macro for numbers 
            lines[0] = Macro.NormalizeFraction(lines[0]);
            lines[1] = Macro.NormalizeFraction(lines[1]);
            lines[2] = Macro.NormalizeFraction(lines[2]);
            lines[3] = Macro.NormalizeFraction(lines[3]);
            lines[4] = Macro.NormalizeFraction(lines[4]);
            lines[5] = Macro.NormalizeFraction(lines[5]); 

            Vector3 position = new Vector3(float.Parse(lines[0]), float.Parse(lines[1]), float.Parse(lines[2]));
            Vector3 rotation = new Vector3(float.Parse(lines[3]), float.Parse(lines[4]), float.Parse(lines[5]));

            iris.eulerAngles = rotation;
            iris.position = position;

            if (lines.Length > 6) {
                
                if (useGlobalIRISSettings) {
                    // The flag is saved through bool.ToString(), for example "True", hence the
                    // lowercase comparison.
                    showTable = lines[6].ToLower() == "true";
                }
                visualToggle.isOn = showTable;
            }
            if(lines.Length > 12) {

                //Macro for numbers 
                lines[7] = Macro.NormalizeFraction(lines[7]);
                lines[8] = Macro.NormalizeFraction(lines[8]);
                lines[9] = Macro.NormalizeFraction(lines[9]);
                lines[10] = Macro.NormalizeFraction(lines[10]);
                lines[11] = Macro.NormalizeFraction(lines[11]);
                lines[12] = Macro.NormalizeFraction(lines[12]);

                Vector3 startPosition = new Vector3(float.Parse(lines[7]), float.Parse(lines[8]), float.Parse(lines[9]));
                Vector3 startRotation = new Vector3(float.Parse(lines[10]), float.Parse(lines[11]), float.Parse(lines[12]));

                startButton.transform.localPosition = startPosition;
                startButton.transform.localEulerAngles = startRotation;
                // The replay point reuses the start button's local pose.
                replayPoi.transform.localPosition = startPosition;
                replayPoi.transform.localEulerAngles = startRotation;
            }
            if (lines.Length > 18) {

                lines[13] = Macro.NormalizeFraction(lines[13]);
                lines[14] = Macro.NormalizeFraction(lines[14]);
                lines[15] = Macro.NormalizeFraction(lines[15]);
                lines[16] = Macro.NormalizeFraction(lines[16]);
                lines[17] = Macro.NormalizeFraction(lines[17]);
                lines[18] = Macro.NormalizeFraction(lines[18]);

                Vector3 quizPosition = new Vector3(float.Parse(lines[13]), float.Parse(lines[14]), float.Parse(lines[15]));
                Vector3 quizRotation = new Vector3(float.Parse(lines[16]), float.Parse(lines[17]), float.Parse(lines[18]));

                quizPanel.position = quizPosition;
                quizPanel.eulerAngles = quizRotation;
            }
            // With the list still empty, this first call records the inactive children, and it
            // also rewrites the file.
            SetTableVisibility(showTable);
            pb_Scene.instance.RepositionTools();

            if (deactivatedByDefault.Count == 0) {
                // Keeps the list non-empty so later calls never rescan, even when no child was
                // inactive.
                deactivatedByDefault.Add(gameObject);
            }

        }
        else 
            //Write
            File.WriteAllText(savePath, string.Format("{0:F5}\n{1:F5}\n{2:F5}\n{3:F5}\n{4:F5}\n{5:F5}\n{6}\n{7:F5}\n{8:F5}\n{9:F5}\n{10:F5}\n{11:F5}\n{12:F5}\n{13:F5}\n{14:F5}\n{15:F5}\n{16:F5}\n{17:F5}\n{18:F5}",
                                                      iris.position.x, iris.position.y, iris.position.z, 
                                                      iris.eulerAngles.x, iris.eulerAngles.y, iris.eulerAngles.z,
                                                      showTable,
                                                      startButton.transform.localPosition.x, startButton.transform.localPosition.y, startButton.transform.localPosition.z,
                                                      startButton.transform.localEulerAngles.x, startButton.transform.localEulerAngles.y, startButton.transform.localEulerAngles.z,
                                                      quizPanel.position.x, quizPanel.position.y, quizPanel.position.z,
                                                      quizPanel.eulerAngles.x, quizPanel.eulerAngles.y, quizPanel.eulerAngles.z));
        // Registered last, once iris and savePath are set, since SavePosition needs both.
        pb_Selection.AddOnRemovedFromSelectionListener(OnRemovedFromSelection);
    }

    private void OnRemovedFromSelection(IEnumerable<GameObject> selection)
    {
        // Deselecting the table shows the hide objects again and deselecting the quiz panel hides
        // it, undoing SetPosition and SetQuizPosition; any deselection saves.
        foreach (GameObject go in selection)
        {
            if (go == iris.gameObject)
            {
                foreach (GameObject objs in hide)
                {
                    objs.SetActive(true);
                }
    
            }
            if (go == quizPanel.gameObject) {
                quizPanel.gameObject.SetActive(false);
            }
        }
        SavePosition();
    }

    public void SetTableVisibility(bool value)
    {
        // Forwards the call with saving turned on.
        SetTableVisibility(value, true);
    }

    public void SetTableVisibility(bool value, bool save=true)
    {
        showTable = value;
        // Default-inactive children are recorded instead of toggled only while the list is empty.
        RecursiveJob(irisVisual, value, deactivatedByDefault.Count == 0);
        if (save)
            SavePosition();
    }

    /// <summary>
    /// Walks t depth-first, children before their parent, skipping any child that has the pb_Scene
    /// instance's name together with its whole subtree. An object with a renderer, collider, canvas
    /// or light is set active to match show; other objects are left as they are, but their children
    /// are still visited.
    /// </summary>
    void RecursiveJob(Transform t, bool show, bool add = false)
    {
        foreach (Transform t2 in t)
        {
            if (t2.name != pb_Scene.instance.name)
            {
                if (t2.childCount > 0)
                {
                    RecursiveJob(t2, show, add);
                }
                MeshRenderer mesh = t2.GetComponent<MeshRenderer>();
                Collider coll = t2.GetComponent<Collider>();
                Canvas canvas = t2.GetComponent<Canvas>();
                Light light = t2.GetComponent<Light>();
                // In recording mode an inactive object is added and left alone, while active
                // objects are toggled in the same pass.
                if (add && !t2.gameObject.activeSelf)
                {
                    deactivatedByDefault.Add(t2.gameObject);
                }
                else if (!deactivatedByDefault.Contains(t2.gameObject))
                {
                    if (mesh)
                        mesh.gameObject.SetActive(show);
                    if (coll)
                        coll.gameObject.SetActive(show);
                    if (canvas)
                        canvas.gameObject.SetActive(show);
                    if (light)
                        light.gameObject.SetActive(show);
                }                
            }
        }
    }

    /// <summary>
    /// Hides the hide objects and selects the table so it can be moved; deselecting it restores
    /// them and saves.
    /// </summary>
    public void SetPosition()
    {
        foreach (GameObject objs in hide)
        {
            objs.SetActive(false);
        }
        pb_Selection.Clear();
        pb_Selection.AddToSelection(iris.gameObject);
    }

    public void SetStartButtonPosition()
    {
        pb_Selection.Clear();
        pb_Selection.AddToSelection(startButton);
    }
    /// <summary>
    /// The quiz panel is shown only while it is selected.
    /// </summary>
    public void SetQuizPosition()
    {
        pb_Selection.Clear();
        pb_Selection.AddToSelection(quizPanel.gameObject);
        quizPanel.gameObject.SetActive(value: true);
    }

    /// <summary>
    /// Writes all 19 lines with five decimals and the flag as True or False; the start button uses
    /// local coordinates and the quiz panel world coordinates, matching the loader, so any change
    /// here must keep the line order that Start reads.
    /// </summary>
    void SavePosition()
    {
        File.WriteAllText(savePath, string.Format("{0:F5}\n{1:F5}\n{2:F5}\n{3:F5}\n{4:F5}\n{5:F5}\n{6}\n{7:F5}\n{8:F5}\n{9:F5}\n{10:F5}\n{11:F5}\n{12:F5}\n{13:F5}\n{14:F5}\n{15:F5}\n{16:F5}\n{17:F5}\n{18:F5}",
                                          iris.position.x, iris.position.y, iris.position.z,
                                          iris.eulerAngles.x, iris.eulerAngles.y, iris.eulerAngles.z,
                                          showTable,
                                          startButton.transform.localPosition.x, startButton.transform.localPosition.y, startButton.transform.localPosition.z,
                                          startButton.transform.localEulerAngles.x, startButton.transform.localEulerAngles.y, startButton.transform.localEulerAngles.z,
                                          quizPanel.position.x, quizPanel.position.y, quizPanel.position.z,
                                          quizPanel.eulerAngles.x, quizPanel.eulerAngles.y, quizPanel.eulerAngles.z));
    }
}
