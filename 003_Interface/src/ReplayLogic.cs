/*
 * Restarts the level after the headset has been out of use for longer than a timeout, or on demand
 * from the inspector button. Start launches a polling coroutine that ticks about once a second and
 * records when the headset last reported user interaction. When that time is more than UserTimeout
 * minutes old, ReplayLevel fades every renderer under the scene root to transparent. It then
 * clears the hashing, scene and controller state and starts LevelEditorOnLoaded's Replay. While
 * isEditor is true the timeout never fires.
 */
using System.Collections;
using GILES;
using NaughtyAttributes;
using UnityEngine;

public class ReplayLogic : pb_MonoBehaviourSingleton<ReplayLogic>
{
    [Button]
    public void ReplayLevel()
    {
        Transform scene = pb_Scene.instance.transform;
        StartCoroutine(FadeScene(scene));
        // The editor flag is read from SavedUser only here, so until the first replay the
        // inactivity check runs with its initial false value.
        isEditor = SavedUser.instance.isEditor;
        DontDestroyOnLoad(UserManager.instance.gameObject);
    }

    public bool StageStarted = false;

    [Tooltip("User timeout in minutes")]
    public float UserTimeout = 15f;

    bool isEditor = false;
    /// <summary>
    /// -1 means no timestamp is held, which disables the timeout until the headset is next in use.
    /// </summary>
    float lastInVRTime = -1f;

    bool UserInVR()
    {
        // True only while the headset reports active use; standby, idle or no headset count as away.
        return Valve.VR.OpenVR.System != null && Valve.VR.OpenVR.System.GetTrackedDeviceActivityLevel(Valve.VR.OpenVR.k_unTrackedDeviceIndex_Hmd)
            == Valve.VR.EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction;
    }

    private void Start()
    {
        StartCoroutine(InactivityCheck());
    }

    IEnumerator InactivityCheck()
    {
        while (true)
        {
            if (isEditor)
            {
                // Dropping the timestamp on every pass in editor mode means the timeout branch
                // below can never see a value other than -1 while the headset is idle.
                lastInVRTime = -1;
            }

            if (!StageStarted || isEditor)
            {
                yield return new WaitForSecondsRealtime(1f);
            }

            // Example: with UserTimeout 15 the limit is 900 s, so a last use at Time.time 100
            // triggers replay once Time.time passes 1000 with the headset idle.
            if (UserInVR())
            {
                lastInVRTime = Time.time;
            }
            else if (lastInVRTime != -1 && lastInVRTime < (Time.time - UserTimeout * 60))
            {
                // Trigger replay once; the timeout starts again when the headset is back in use.
                ReplayLevel();
                lastInVRTime = -1;
            }

            yield return new WaitForSecondsRealtime(1f);
        }
    }

    IEnumerator FadeScene(Transform scene)
    {
        float i = 1.0f; 
        // Alpha steps down by 0.01 per frame from 1.0 until it falls below zero, about a hundred
        // frames.
        while (i >= 0.0f)
        {
            foreach (Renderer rd in scene.GetComponentsInChildren<Renderer>())
            {
                // Materials are switched to a blending mode first, otherwise lowering alpha would
                // not make them see-through.
                changeMaterialModeToFadeMode(rd);
                int materialIndex = 0;
                foreach (Material m in rd.materials)
                {
                    Color c = m.color;
                    c.a = i;
                    rd.materials[materialIndex].color = c;
                    materialIndex += 1;
                }
            }
            yield return new WaitForEndOfFrame();
            i -= 0.01f;
        }

        // Teardown waits until the fade has finished, then LevelEditorOnLoaded.Replay is started
        // as a coroutine on this object.
        HashingManager.instance.ClearHashTable();
        pb_Scene.instance.Clear();
        Controller.Instance.ClearAll();
        StartCoroutine(FindObjectOfType<LevelEditorOnLoaded>().Replay());
        yield return null;
    }

    void changeMaterialModeToFadeMode(Renderer rd)
    {
        foreach (Material material in rd.materials)
        {
            // _Mode 2 with these blend factors, no depth writes, the alpha-blend keyword and
            // render queue 3000 is the Standard shader's Fade setup.
            material.SetFloat("_Mode", 2);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetInt("_ZWrite", 0);
            material.DisableKeyword("_ALPHATEST_ON");
            material.EnableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            material.renderQueue = 3000;
        }
    }
}
