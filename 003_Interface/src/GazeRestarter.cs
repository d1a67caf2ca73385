using UnityEngine;
using System.Collections;
using GILES;

public class GazeRestarter : MonoBehaviour 
{
    /// <summary>
    /// Gaze meter fill, kept between 0.05 and 1. Each frame of gaze adds 0.01, so about 95 frames
    /// of steady gaze trigger the restart.
    /// </summary>
    private float percent = 0.05f;
    public GameObject[] hide;
    private MeshRenderer mr;
    private Material mat;
    public bool done = false;

    public static GazeRestarter instance;

    public UnityEngine.Events.UnityEvent OnStart;

    IEnumerator Start()
    {
        // Only kept during a tutorial run; otherwise the whole object is removed.
        if (!SavedUser.instance.isTutorial)
        {
            // Destroy waits for the end of the frame; disabled, Update does not run meanwhile.
            enabled = false;
            Destroy(gameObject);
            yield break;
        }

        // singleton
        if (instance && instance != this) 
        {
            // Duplicate: only this component is destroyed, and its GameObject stays.
            enabled = false;
            Destroy(this);
            yield break;
        }
        instance = this;


        mr = GetComponent<MeshRenderer>();
        // .material gives this renderer its own copy, so cutoff changes here do not touch other
        // objects using the same material.
        mat = mr.material;

        // we have to wait until the tutorial has populated the level
        while (LoadingManager.instance.isLoading) 
            yield return new WaitForEndOfFrame();
    }

    // when the level is ended -> restarts the tutorial, reinjects a replayer then destroys this
    public void OnLevelEnded()
    {
        StartCoroutine(LevelEnded());
    }

    IEnumerator LevelEnded()
    {
        yield return new WaitForSeconds(10f); // user should be back into tut

        var go = new GameObject("TutorialInjector");
        var tut = go.AddComponent<TutorialInjector>();
        tut.loadScene = 2;
        // The injector has to outlive the scene change, so it is kept across loads.
        GameObject.DontDestroyOnLoad(go);

        FadeOut.instance.FadeOutNow();
        while (!FadeOut.instance.allBlack)
        {
            yield return new WaitForEndOfFrame();
        }

        GameObject.FindObjectOfType<FollowScript>().gameObject.SetActive(false);

        var canvasse = GameObject.FindObjectsOfType<Canvas>();
        var spriteRenderers = GameObject.FindObjectsOfType<SpriteRenderer>();

        foreach (var x in canvasse)
            x.enabled = false;
        foreach (var x in spriteRenderers)
            x.enabled = false;

        yield return new WaitForSeconds(0.5f);

        HashingManager.instance.ClearHashTable();
        pb_Scene.instance.Clear();
        Controller.Instance.ClearAll();

        // The replay runs on the loader, as this object is destroyed below.
        var loaded = GameObject.FindObjectOfType<LevelEditorOnLoaded>();
        loaded.StartCoroutine(loaded.Replay());

        Destroy(gameObject);
    }

    void Update()
    {
        // With no gaze helper, or once the restart has fired, the meter stays where it is.
        if (!GazePickupHelper.instance || done) return;


        if (GazePickupHelper.instance.target != this.gameObject)
        {
            percent -= 0.01f;

            if (percent <= 0.05f)
                percent = 0.05f;
        }
        else
        {
            percent += 0.01f;

            if (percent >= 1f) 
            {
                // Setting done stops Update from running this again, so the restart fires once.
                done = true;
                percent = 1.0f;

                // restart callback
                TutorialManager.instance.RestartTut();
                OnStart?.Invoke();

                // appear bug-safe (shows up when another grab-able disappears)
                this.mr.enabled = false;
                foreach (var x in this.hide)
                {
                    x.SetActive(false);
                }

                mat.SetFloat("_Cutoff", 0.95f);
                return;
            }
        }

        // Cutoff runs opposite to the fill: 0.95 at rest, falling toward 0 as gaze builds.
        mat.SetFloat("_Cutoff", 1.0f - percent);
    }
}
