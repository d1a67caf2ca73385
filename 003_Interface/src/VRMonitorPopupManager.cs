using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using UnityEngine.Events;
using GILES;

/// <summary>
/// VR monitor that can show an image, a video or a text.
/// Invokes the click event when a hand touches the monitor trigger.
/// </summary>
public class VRMonitorPopupManager : pb_MonoBehaviourSingleton<VRMonitorPopupManager> {
    /// <summary>
    /// Video type requires VideoPlayer reference to display a video
    /// </summary>
    public VideoPlayer vp;
    /// <summary>
    /// Image type requires image reference to display an image 
    /// </summary>
    public Image image;
    ///<summary>
    ///Text type requires text reference to display a text
    ///</summary>
    public Text text;
    /// <summary>
    /// On clicked events binding 
    /// </summary>
    public UnityEvent onMonitorClicked;

#region triggers
    /// <summary>
    /// Only colliders with a HackedHand somewhere above them raise the click, so other objects
    /// entering the trigger are ignored.
    /// </summary>
    public void TriggerCallback(Collider other)
	{
        if (other.gameObject.GetComponentInParent<HackedHand>())
        onMonitorClicked.Invoke();
    }

    /// <summary>
    /// Each Change method activates exactly one of the three displays and hides the other two; the
    /// text display is toggled through its parent so its backdrop shows and hides with it.
    /// </summary>
    public void ChangeMonitorText(string value)
	{
        text.text = value;
        text.transform.parent.gameObject.SetActive(true);
        vp.gameObject.SetActive(false);
        image.gameObject.SetActive(false);
    }

    public void ChangeMonitorImage(Sprite value)
    {
        text.transform.parent.gameObject.SetActive(false);
        vp.gameObject.SetActive(false);
        image.gameObject.SetActive(true);
        image.sprite = value;
    }

    /// <summary>
    /// Only the clip is assigned here; playback is left to the VideoPlayer's own settings.
    /// </summary>
    public void ChangeMonitorVideo(VideoClip value)
    {
        text.transform.parent.gameObject.SetActive(false);
        vp.gameObject.SetActive(true);
        image.gameObject.SetActive(false);
        vp.clip = value;
    }

    #endregion
}
