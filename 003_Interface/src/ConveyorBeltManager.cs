/*
 * Drives a conveyor belt singleton. Bodies inside its trigger are moved along its forward axis at
 * currentSpeed, and bodies leaving it get that speed as an impulse. When started, Update runs a
 * stop-and-go cycle: after StopInterval the target speed drops to 0, the actual speed eases down,
 * and after StopTime at near standstill it restores. The belt and end textures scroll with the
 * speed. Settings are written through ISerializable and applied to the live belt with LoadCBM.
 */
using GILES;
using NaughtyAttributes;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using UnityEngine;

public class ConveyorBeltManager : pb_MonoBehaviourSingleton<ConveyorBeltManager>, ISerializable
{
    public float speed = 1f;
    /// <summary>
    /// This is the Lerp weight kept from the previous speed each frame: 0 jumps straight to the
    /// target speed, and 0.99 changes very slowly.
    /// </summary>
    [Range(0, 0.99f)]
    public float SpeedFalloff = .5f;
    public float StopInterval = 4f;
    public float StopTime = 2f;

    [Range(0.2f, 10f)]
    [MinValue(0.2f)]
    [OnValueChanged("EditorBeltLengthChanged")]
    public float BeltLength = 1f;
    [Range(0.1f, 1f)]
    [MinValue(0.1f)]
    [OnValueChanged("EditorBeltWidthChanged")]
    public float BeltWidth = 0.1f;
    
    
    public GameObject conveyorBelt;
    [HideInInspector]
    public bool isEnabled = false;
    //Internal
    private float stopInterval = 4f;
    private float stopTime = 2f;
    /// <summary>
    /// This is the speed restored after each stop; SetSpeed and LoadCBM keep it in step with speed.
    /// </summary>
    private float defaultSpeed = 1f;
    public bool started;

    public Material beltEndMaterial;
    public GameObject BeltStart;
    public GameObject BeltEnd;

    /// <summary>
    /// Copies the saved settings from another instance onto this one and applies visibility and
    /// size to the belt. The running countdowns are not reset here.
    /// </summary>
    internal void LoadCBM(ConveyorBeltManager cbm)
    {
        isEnabled = cbm.isEnabled;
        speed = cbm.speed;
        defaultSpeed = speed;
        SpeedFalloff = cbm.SpeedFalloff;
        StopInterval = cbm.StopInterval;
        StopTime = cbm.StopTime;
        BeltLength = cbm.BeltLength;
        BeltWidth = cbm.BeltWidth;
        conveyorBelt.SetActive(isEnabled);
        SetBeltLength(BeltLength);
        SetBeltWidth(BeltWidth);
    }

    /// <summary>
    /// The belt object starts hidden; it is shown only when something activates it, such as LoadCBM
    /// with isEnabled set.
    /// </summary>
    void Awake()
    {
        base.Awake();
        conveyorBelt.SetActive(false);
    }

    public void BeltUsageChanged()
    {
        // activeInHierarchy is false when any parent is inactive, so that also counts as disabled.
        isEnabled = (conveyorBelt.activeInHierarchy) ? true : false;
    }


    void Start()
    {
        stopInterval = StopInterval;
        stopTime = StopTime;
        defaultSpeed = speed;

        // Renderer.material returns this renderer's own material instance, so scrolling it does
        // not touch the shared asset.
        beltMaterial = GetComponent<Renderer>().material;
    }

    Material beltMaterial;
    float currentSpeed;

    void Update()
    {

        if (!started) return;

        // The interval counts down only while positive, so after it fires speed stays 0 until the
        // stop timer below restores it.
        if (stopInterval > 0)
        {
            stopInterval -= Time.deltaTime;

            if (stopInterval <= 0)
            {
                speed = 0f;
            }
        }
        // This eases per frame toward speed. For example, with speed 1, currentSpeed 0 and falloff
        // 0.5, frames give 0.5, 0.75, 0.875 and so on. The rate depends on frame rate, not on
        // deltaTime.
        currentSpeed = Mathf.Lerp(speed, currentSpeed, SpeedFalloff);
        // The stop timer runs only once the belt has nearly halted below 0.001, then restores the
        // default speed and restarts the interval; a stop time of 0 restores it at once.
        if (Math.Abs(currentSpeed) < 0.001f && stopTime >= 0)
        {
            stopTime -= Time.deltaTime;

            if (stopTime <= 0)
            {
                stopTime = StopTime;
                speed = defaultSpeed;
                stopInterval = StopInterval;
            }
        }
        // Tiling follows the belt scale times 10. The offset advances by currentSpeed times 0.1
        // per frame, so texture motion stops when the belt does.
        beltMaterial.mainTextureScale = new Vector2(transform.localScale.x * 10f, transform.localScale.z * 10f);
        beltMaterial.mainTextureOffset = beltMaterial.mainTextureOffset + (Vector2.up * currentSpeed * 0.1f);
        if (beltEndMaterial)
        {
            beltEndMaterial.mainTextureOffset = beltEndMaterial.mainTextureOffset + (Vector2.up * currentSpeed * 0.1f);
        }
    }

    private void EditorBeltLengthChanged()
    {
        SetBeltLength(BeltLength);
    }
    private void EditorBeltWidthChanged()
    {
        SetBeltWidth(BeltWidth);
    }

    public void SelectBelt()
    {
        pb_Selection.Clear();
        pb_Selection.AddToSelection(conveyorBelt);
        pb_SelectionHandle.instance.SetTool(Tool.Position);
    }

    public void SetSpeed(float value)
    {
        speed = value;
        defaultSpeed = speed;
    }

    /// <summary>
    /// Parses user text: both ',' and '.' become the current culture's currency decimal separator
    /// before parsing. For example, "2.5" in a comma culture becomes "2,5", which is 2.5. Text with
    /// both separators, or text that is not a number, makes Convert.ToSingle throw. The result sets
    /// both the setting and the running countdown.
    /// </summary>
    public void SetStopTime(string value)
    {

        CultureInfo ci = CultureInfo.CurrentCulture;
        NumberFormatInfo provider = ci.NumberFormat;
        value = value.Replace(',', provider.CurrencyDecimalSeparator[0]);
        value = value.Replace('.', provider.CurrencyDecimalSeparator[0]);
        stopTime = StopTime = Convert.ToSingle(value, provider);
    }
    public void SetStopInterval(string value)
    {

        CultureInfo ci = CultureInfo.CurrentCulture;
        NumberFormatInfo provider = ci.NumberFormat;
        value = value.Replace(',', provider.CurrencyDecimalSeparator[0]);
        value = value.Replace('.', provider.CurrencyDecimalSeparator[0]);
        stopInterval = StopInterval = Convert.ToSingle(value, provider);
    }
    /// <summary>
    /// Length is the belt's z scale. The end pieces sit at half of ten times the scale plus 0.085
    /// from the centre; for example, size 1 puts them at -5.085 and +5.085.
    /// </summary>
    public void SetBeltLength(float size)
    {
        transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, size);
        BeltStart.transform.localPosition = new Vector3(0f, -0.105f, (-size * 10 / 2) - 0.085f);
        BeltEnd.transform.localPosition = new Vector3(0f, -0.105f, (size * 10 / 2) + 0.085f);
        BeltLength = size;
    }

    /// <summary>
    /// Width is the belt's x scale, and the end pieces stretch along z to match. BeltEnd gets y
    /// scale -1, mirroring it against BeltStart.
    /// </summary>
    public void SetBeltWidth(float size)
    {
        transform.localScale = new Vector3(size, transform.localScale.y, transform.localScale.z);
        BeltStart.transform.localScale = new Vector3(1f, 1f, size * 10);
        BeltEnd.transform.localScale = new Vector3(1f, -1f, size * 10);
        BeltWidth = size;

    }
    void OnTriggerStay(Collider col)
    {
        // Bodies held in a hand are not carried by the belt; the body's component may sit on a
        // parent of the collider.
        var throwable = col.GetComponentInParent<ThrowableCanDisable>();
        if (throwable && throwable.interactable.attachedToHand)
        {
            return;
        }
        // This moves the body's transform directly rather than applying force. A collider with no
        // Rigidbody on itself or a parent makes this throw.
        col.GetComponentInParent<Rigidbody>().transform.position += transform.forward * currentSpeed * Time.deltaTime;
    }
    private void OnTriggerExit(Collider other)
    {
        try
        {
            // Gives the leaving body (its Rigidbody may sit on a parent of the collider) the belt's
            // speed as an impulse so it keeps moving; errors such as a missing Rigidbody are ignored.
            other.GetComponentInParent<Rigidbody>().AddForce(transform.forward * currentSpeed, ForceMode.Impulse);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Resets the scroll offsets. beltEndMaterial is changed as assigned, not as a per-renderer
    /// copy, so without this its offset would keep the scrolled value. Errors from a missing
    /// material are ignored.
    /// </summary>
    private void OnDestroy()
    {
        try
        {
            beltMaterial.mainTextureOffset = Vector2.zero;
            beltEndMaterial.mainTextureOffset = Vector2.zero;
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// The keys must match the ones read back in the serialization constructor below.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("isEnabled", isEnabled);
        info.AddValue("speed", speed);
        info.AddValue("SpeedFalloff", SpeedFalloff);
        info.AddValue("StopInterval", StopInterval);
        info.AddValue("StopTime", StopTime);
        info.AddValue("BeltLength", BeltLength);
        info.AddValue("BeltWidth", BeltWidth);

        info.AddValue("position", conveyorBelt.transform.position, typeof(Vector3));
        info.AddValue("rotation", conveyorBelt.transform.rotation, typeof(Quaternion));
    }

    /// <summary>
    /// The settings land on the new object, where LoadCBM can copy them from. Position and rotation
    /// go straight onto the current singleton's belt, and any failure there, such as no instance
    /// yet, is ignored.
    /// </summary>
    public ConveyorBeltManager(SerializationInfo info, StreamingContext context)
    {
        isEnabled = info.GetBoolean("isEnabled");
        speed = info.GetSingle("speed");
        SpeedFalloff = info.GetSingle("SpeedFalloff");
        StopInterval = info.GetSingle("StopInterval");
        StopTime = info.GetSingle("StopTime");
        BeltLength = info.GetSingle("BeltLength");
        BeltWidth = info.GetSingle("BeltWidth");


        try
        {
            ConveyorBeltManager.instance.conveyorBelt.transform.position = (Vector3)info.GetValue("position", typeof(Vector3));
            ConveyorBeltManager.instance.conveyorBelt.transform.rotation = (Quaternion)info.GetValue("rotation", typeof(Quaternion));
        }
        catch (Exception)
        {
        }
    }
}
