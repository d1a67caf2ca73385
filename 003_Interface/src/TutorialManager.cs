/*
 * Runs a voice-guided tutorial in stages. Start darkens the scene and hides the editor when
 * SavedUser is in tutorial mode. StartTut waits for the headset to be in use and plays clips 0 to
 * 2. PollModelRenderers then waits for a hand to be chosen, and AfterHandSelect fades to black,
 * loads the tutorial level and fades back in. The stages share the AudioSource aus set in StartTut
 * and the light states saved in Start. The tutorial array needs at least six clips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GILES;
using GILES.Interface;
using NaughtyAttributes;
using TriLibCore;
using UnityEngine;
using Valve.VR;
using Vectrosity;
using ViveHandTracking;
using Object = UnityEngine.Object;
using SceneManagement = UnityEngine.SceneManagement.SceneManager;
using SceneLoadMode = UnityEngine.SceneManagement.LoadSceneMode;
using AsyncOperation = UnityEngine.AsyncOperation;

public class TutorialManager : MonoBehaviour
{
    bool loaded;
    
    public ModelRenderer[] modelRenderers;
    public AudioClip[] tutorial;
    AudioSource aus;

    /// <summary>
    /// Each light's original active state, saved in Start and written back when a hand is selected.
    /// </summary>
    Dictionary<Light, bool> lightDictionary = new Dictionary<Light, bool>();
    
    /// <summary>
    /// Set when a hand is selected; it switches PollModelRenderers from scanning to fading.
    /// </summary>
    bool inFade;
    float fade;

    public GameObject leftHud, rightHud;

    public static TutorialManager instance;
    /// <summary>
    /// This stops every coroutine on this component, including StartTut and the polling loop.
    /// </summary>
    public void StopLoading()
    {
        StopAllCoroutines();
    }
    
    [Button()]
    public void RestartTut()
    {
        // Each call starts a new StartTut without stopping one that is already running.
        StartCoroutine(StartTut());
    }
    
    [Button()]
    void SkipAll()
    {
        // Jumps straight to the post-selection stage, which reads aus on its first line, so
        // StartTut must have set it first.
        StartCoroutine(AfterHandSelect());
    }

    Light[] lights;
    IEnumerator Start()
    {
        // A second manager removes only this component, not its GameObject.
        if (instance && instance != this)
        {
            Destroy(this);
            yield break;
        }

        instance = this;
        yield return new WaitForSeconds(0.5f);

        // Outside tutorial mode, both HUDs show at once and the rest of Start does not run.
        if (!SavedUser.instance.isTutorial)
        {
            leftHud.SetActive(true);
            rightHud.SetActive(true);
            yield break;
        }
        
        while (LoadingManager.instance.isLoading)
        {
            yield return new WaitForEndOfFrame();
        }

        var mrs = FindObjectsOfType<ModelRenderer>();
        foreach (var mr in mrs)
            mr.InTutorial = true;
        
        lights = FindObjectsOfType<Light>();
        foreach (var l in lights)
        {
            // Each light's GameObject is deactivated, not just the Light component, so anything
            // else on that object is hidden too.
            lightDictionary.Add(l,l.gameObject.activeSelf);
            l.gameObject.SetActive(false);
        }
            

        // Disables the object two levels above the prefab browser; AfterHandSelect re-enables the
        // same one.
        pb_PrefabBrowser.instance.transform.parent.parent.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.27f);
        
        // TablePositionSetter stays hidden until PollModelRenderers sees a hand selected.
        TablePositionSetter.instance.gameObject.SetActive(false);
    }

    public IEnumerator StartTut()
    {
        aus = GetComponent<AudioSource>();
        aus.clip = tutorial[0];
        yield return new WaitForSeconds(0.57f);
        // Polls once a second until the headset reports user interaction.
        while (!UserInVR())
        {
            yield return new WaitForSeconds(1f);
        }
        yield return new WaitForSeconds(1f);
        aus.Play();
        
        loaded = true;

        while (aus.isPlaying)
            yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(2f);
        aus.clip = tutorial[1];
        aus.Play();
        
        // Clips 1 and 2 play back to back, unlike the two-second pause after clip 0.
        while (aus.isPlaying)
            yield return new WaitForEndOfFrame();
        aus.clip = tutorial[2];
        aus.Play();
        
        while (aus.isPlaying)
            yield return new WaitForEndOfFrame();
        // Polling for hand selection begins only after the third clip ends.
        StartCoroutine(PollModelRenderers());
    }

    IEnumerator PollModelRenderers()
    {
        while (true)
        {
            // After selection, each frame calls WhiteAwayNow until stillWhite clears. Then clip 3
            // plays, AfterHandSelect starts once, and break ends this loop.
            if (inFade)
            {
                FadeOut.instance.WhiteAwayNow();
                if (!FadeOut.instance.stillWhite)
                {
                    aus.clip = tutorial[3];
                    aus.Play();
                    StartCoroutine(AfterHandSelect());
                    break;
                }
            }
            else
            {
                // Every renderer is flagged as having reached the tutorial stage on each frame. If
                // several report handSelected, the last one in array order sets the HUDs and
                // handTracking.
                foreach (var item in modelRenderers)
                {
                    item._tutStageReached = true;
                    if (item.handSelected)
                    {
                        leftHud.SetActive(item.IsLeft);
                        rightHud.SetActive(!item.IsLeft);
                        // A left hand stores 2 and a right hand stores 1.
                        SavedUser.instance.handTracking = (byte)(item.IsLeft?2:1);
                        TablePositionSetter.instance.gameObject.SetActive(true);
                        foreach (var lightState in lightDictionary)
                        {
                            lightState.Key.gameObject.SetActive(lightState.Value);
                        }
                        inFade = true;
                    }
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator AfterHandSelect()
    {
        // Clip 3, or whatever is still playing, finishes before clip 4 starts.
        while (aus.isPlaying)
            yield return new WaitForEndOfFrame();
        aus.clip = tutorial[4];
        aus.Play();
        yield return new WaitForEndOfFrame();
        while (aus.isPlaying)
            yield return new WaitForEndOfFrame();
        FadeOut.instance.FadeOutNow();
        // The level is loaded only after FadeOut reports allBlack.
        while (!FadeOut.instance.allBlack)
            yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.5f);

        string levelName = "tutorial.json";
        string contents = pb_FileUtility.ReadFile(levelName);
        // The loader object carries the level JSON and names in a StartStageOnLoad component.
        GameObject stageObject = new GameObject("loader");
        StartStageOnLoad stage = stageObject.AddComponent<StartStageOnLoad>();
        var title = Path.GetFileName(levelName);
        // Strips the extension from the title, so "tutorial.json" gives lastLevelName "tutorial".
        title = title.Remove(title.LastIndexOf('.'));
        stage.lastLevelName = title;
        stage.stageJson = contents;
        stage.levelName = Path.GetFileName(levelName);
        SavedUser.instance.levelName = Path.GetFileName(levelName);

        pb_PrefabBrowser.instance.transform.parent.parent.gameObject.SetActive(true);
        // Runs LevelEditorOnLoaded.Start directly as a coroutine once the editor UI is active
        // again.
        StartCoroutine(FindObjectOfType<LevelEditorOnLoaded>().Start());
        FadeOut.instance.FadeInNow();
        while (FadeOut.instance.allBlack)
            yield return new WaitForEndOfFrame();
        
        // The final clip plays only after the screen is no longer black.
        aus.clip = tutorial[5];
        aus.Play();
    }

    /// <summary>
    /// True only while OpenVR reports the headset at the user-interaction activity level; any other
    /// level, such as idle, counts as not in VR.
    /// </summary>
    bool UserInVR()
    {
        return OpenVR.System.GetTrackedDeviceActivityLevel(OpenVR.k_unTrackedDeviceIndex_Hmd) ==
               EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction;
    }

    void Update()
    {
    }

    /// <summary>
    /// Recursively sets alpha on the mesh renderers, sprite renderers and canvases of t and all its
    /// descendants. An inactive object skips its own components, but its children are still
    /// visited.
    /// </summary>
    void Fade(Transform t,float value)
    {
        if (t.gameObject.activeSelf)
        {
            var mr = t.GetComponent<MeshRenderer>();
            var sr = t.GetComponent<SpriteRenderer>();
            var canvas = t.GetComponent<Canvas>();

            if (mr)
            {
                // Reading materials creates per-renderer copies, so shared material assets are
                // left unchanged.
                ChangeMaterialsModeToFadeMode(mr.materials);
                foreach (var mat in mr.materials)
                    mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, value);
            }

            if (sr)
            {
                ChangeMaterialModeToFadeMode(sr);
                sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, value);
            }

            if (canvas)
            {
                var canvasGroup = canvas.GetComponent<CanvasGroup>();
                // A CanvasGroup is added when missing so the whole canvas fades through one alpha
                // value.
                if (!canvasGroup) canvasGroup = t.gameObject.AddComponent<CanvasGroup>();
                canvasGroup.alpha = value;
            }
        }

        
        
        foreach (Transform child in t)
            Fade(child,value);
    }
    
    /// <summary>
    /// Puts the renderer's material into the Standard shader's Fade setup:
    /// SrcAlpha/OneMinusSrcAlpha blending, only the alpha-blend keyword on, and the transparent
    /// render queue 3000.
    /// </summary>
    void ChangeMaterialModeToFadeMode( Renderer rd ) 
    {
        rd.material.SetFloat("_Mode", 2);
        rd.material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        rd.material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);     // DstBlend = oneMinus src Alpha 
        rd.material.DisableKeyword("_ALPHATEST_ON");
        rd.material.EnableKeyword("_ALPHABLEND_ON");
        rd.material.DisableKeyword("_ALPHAPREMULTIPLY_ON"); 
        rd.material.renderQueue = 3000;
    }

    /// <summary>
    /// Applies the same Fade setup to each material in the array.
    /// </summary>
    void ChangeMaterialsModeToFadeMode(Material[] mats)
    {
        foreach (var mat in mats)
        {
            mat.SetFloat("_Mode", 2);
            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);     // DstBlend = oneMinus src Alpha 
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.EnableKeyword("_ALPHABLEND_ON");
            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON"); 
            mat.renderQueue = 3000;  
        }
    }
    
}
