using System.Collections;
using GILES;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoadingManager : pb_MonoBehaviourSingleton<LoadingManager>
{

    [SerializeField]
    private Text loadingTitle,loadingText; 
    [SerializeField]
    private RectTransform loadingImg;
    public float rotatingAngle = 10;
    [SerializeField]
    private GameObject loadingWindow;
    void Start()
    {
        // Missing references fall back: both texts use the same component on this object. An empty
        // object stands in for the window so SetActive still works.
        if(loadingText == null)
            loadingText = gameObject.DemandComponent<Text>();

        if(loadingTitle == null)
            loadingTitle = gameObject.DemandComponent<Text>();
        
        if(loadingWindow == null)
            loadingWindow = new GameObject("temp");
        

        SetConnecting();
    }
    public UnityEvent onTimeOut,onCompleated,onDelayedCompleated;

    public float timeout = 10f;

    /// <summary>
    /// The countdown restarts at 10 seconds each time the object is enabled, overriding the
    /// inspector value.
    /// </summary>
    private void OnEnable() {
        timeout = 10f;
    }
    [HideInInspector]
    public bool isLoading = false;
    public void ShowWindow()
    {   
        isLoading = true;       
        // Each load starts a new countdown.
        timeout = 10f;
        loadingWindow.SetActive(true);
    }
    /// <summary>
    /// onCompleated fires at once and onDelayedCompleated fires 2.5 seconds later.
    /// </summary>
    public void HideWindow()
    {
        isLoading = false;
        loadingWindow.SetActive(false);
        onCompleated.Invoke();
        StartCoroutine(DelayedEvent());
    }

    public void SetSyncing()
    {
        loadingText.text = Macro.T("SYNCING");
        loadingTitle.text = Macro.T("SYNCING");
    }
    public void SetConnecting()
    {
        loadingText.text = Macro.T("CONNECTING");
        loadingTitle.text = Macro.T("CONNECTING");
    }
    public void SetLoading()
    {
        loadingText.text = Macro.T("LOADING");
        loadingTitle.text = Macro.T("LOADING");
    }

    IEnumerator DelayedEvent()
    {
        yield return new WaitForSeconds(2.5f);
        onDelayedCompleated.Invoke();
    }
    /// <summary>
    /// This runs per physics step. At a step of 0.02 s, 10 degrees per step is 500 degrees a
    /// second. Without loadingImg, or while the window is hidden, the timeout does not count down.
    /// onTimeOut fires once per countdown, when it crosses zero.
    /// </summary>
    void FixedUpdate()
    {

        if (!loadingImg)
            return;
        loadingImg.eulerAngles += Vector3.forward * rotatingAngle;

        if(timeout > 0 && loadingWindow.activeSelf)
        {
            timeout -= Time.fixedDeltaTime;
            if(timeout <=0)
            {
                onTimeOut.Invoke();
            }
        }
    }
}
