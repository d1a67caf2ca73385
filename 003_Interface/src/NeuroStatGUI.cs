/*
 * Shows a NeuroTag's live state in a UI Text. Event handlers record the confidence, the trigger
 * time, the maintain start and activation, and Update formats them every frame.
 */
using UnityEngine;
using NextMind.NeuroTags;
using Text = UnityEngine.UI.Text;

[RequireComponent(typeof(NeuroTag))]
public class NeuroStatGUI : MonoBehaviour 
{
    private Camera cam;
    private GameObject go;
    private float conf = 0;
    private bool triggered = false;
    private bool maintained = false;
    private bool active = false;
    private float trigg = 0;
    private float maintainStart = 0;

    public Text text;

    void Start () 
    {
        cam = Camera.main;
        go = this.GetComponent<NeuroTag>().StimulationRenderers[0];
    }
	
    public void OnConfidenceChanged(float value)
    {
        conf = value;
    }

    public void OnTriggered()
    {
        this.triggered = true;
        trigg = Time.time;

        Debug.Log("OnTriggered @ " + Time.time);
    }

    public void OnMaintainned()
    {
        // Only the first call after a release sets the start time, so the shown duration counts
        // from when maintaining began.
        if (maintained == false) 
        {
            maintainStart = Time.time;
        }

        this.maintained = true;

        Debug.Log("OnMaintainned @ " + Time.time);
    }

    public void OnReleased()
    {
        this.triggered = false;
        this.maintained = false;
    }

    public void OnBecameActivated()
    {
        this.active = true;
    }

    public void OnBecameDeactivated()
    {
        this.active = false;
    }

    // Update is called once per frame
    void Update () 
    {
        // Confidence is shown as a percentage, e.g. 0.8734 as 87.34 with a percent sign. While
        // maintained, the third line shows the seconds since maintainStart; otherwise it shows
        // False.
        this.text.text = string.Format("Confidence: {0:P2}\nLast triggered at {1:F1}\nMaintained: {2}\nActive: {3}", conf, trigg, (maintained ? (Time.time - maintainStart).ToString("F1") : "False"), active);
    }
}
