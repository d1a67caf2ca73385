/*
 * A coroutine Start waits until the active scene leaves menuscene, loads loadScene, then waits for
 * LoadingManager to finish plus 5.5 seconds. For scene 1 only, it plays a clip and hooks
 * GazeRestarter to the level-ended event. It then destroys its own GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using GILES.Interface;
using TriLibCore;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class TutorialInjector : MonoBehaviour
{
    public AudioClip ac;
    /// <summary>
    /// Defaults to build index 0.
    /// </summary>
    internal int menuscene;
    internal int loadScene = 1;

    IEnumerator Start()
    {
        while (SceneManager.GetActiveScene().buildIndex == menuscene) yield return null;
        SceneManager.LoadSceneAsync(loadScene);
        while (SceneManager.GetActiveScene().buildIndex != loadScene) yield return new WaitForSeconds(0.5f);
        yield return new WaitForSeconds(0.5f);
        while (LoadingManager.instance.isLoading)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(5.5f);
        var go = gameObject;
        if (loadScene == 1)
        {
            var aus = go.AddComponent<AudioSource>();
            aus.clip = ac;
            aus.Play();
            var lme = MiscLogicManager.instance.OnEnded;
            // The listener is added only when OnEnded exists, and it needs a GazeRestarter in the
            // loaded scene.
            if (lme != null)
                lme.AddListener(FindObjectOfType<GazeRestarter>().OnLevelEnded);
            while (aus.isPlaying)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        
        // Destroying the GameObject also removes the AudioSource added above, so playback must end
        // first.
        Destroy(go);
        yield break;
    }

}
