/*
 * Carries a level into this scene through a StartStageOnLoad object. Start finds it, waits until
 * LoadingManager is idle, loads its JSON into pb_Scene, keeps the name and JSON, and destroys it.
 * Replay builds a new carrier from those kept values and loads scene 1 again, so the same hand-off
 * repeats. Start then hides objects from plain users, waits for Controller to finish loading, and
 * may start the stages.
 */
using System.Collections;
using GILES;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelEditorOnLoaded : MonoBehaviour
{
    /// <summary>
    /// If Start found no carrier, the kept name and JSON still hold their initial values and are
    /// copied as they are.
    /// </summary>
    public IEnumerator Replay()
    {
        Destroy(GameObject.Find("Player"));
        yield return new WaitForEndOfFrame();

        GameObject go = new GameObject("ssol");

        StartStageOnLoad ssol = (StartStageOnLoad) go.AddComponent(typeof(StartStageOnLoad));
        ssol.lastLevelName = lastLoadedName;
        ssol.stageJson = lastLoadedJson;
        yield return new WaitForEndOfFrame();
        SceneManager.LoadScene(1);
    }

    private string lastLoadedJson = "";
    private string lastLoadedName = "";

    public GameObject[] hideFromUser;
    public IEnumerator Start()
    {
        // Waiting to the end of the frame lets every Start and Update of this frame run before the
        // carrier is looked up.
        yield return new WaitForEndOfFrame();
        StartStageOnLoad ssol = (StartStageOnLoad) FindObjectOfType(typeof(StartStageOnLoad));

        bool wasssol = false;
        if(ssol)
        {
            wasssol = true;

            while(LoadingManager.instance.isLoading)
            {
                yield return new WaitForEndOfFrame();
            }

            // The name is set before LoadLevel runs, so it is already in place during loading.
            pb_Scene.instance.currentLevelName = ssol.lastLevelName;
            pb_Scene.LoadLevel(ssol.stageJson, true );


            lastLoadedName = ssol.lastLevelName;
            lastLoadedJson = ssol.stageJson;
            
            Destroy(ssol.gameObject);
        }
        

        // currentUser is checked for null before .Value is read, and only the User access type
        // hides the listed objects.
        if(SavedUser.instance.currentUser !=null && SavedUser.instance.currentUser.Value.Access == UserManager.UserType.User)
        {      
            foreach(GameObject h in hideFromUser)
            {
                h.SetActive(false);            
            }
        }
        yield return new WaitForEndOfFrame();
        
        
        while(Controller.Instance.isLoading)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();

        // Unlike StartStages, this path does not set ReplayLogic.StageStarted.
        if(AutoStartStages)
        {
            StartAction stageStart = (StartAction) FindObjectOfType(typeof(StartAction));

            if(stageStart) 
            {
                stageStart.Play();
            }
        }

        // Hover-end events are raised only when a level came in through a carrier.
        if(wasssol)
        {
            foreach(Valve.VR.InteractionSystem.InteractableHoverEvents hover in FindObjectsOfType<Valve.VR.InteractionSystem.InteractableHoverEvents>())
            {
                hover.onHandHoverEnd.Invoke();
            }
        }
    }

    public bool AutoStartStages = false;
    /// <summary>
    /// Plays the first StartAction found and marks the stage as started; does nothing if there is
    /// none.
    /// </summary>
    public void StartStages()
    {
        StartAction stageStart = (StartAction) FindObjectOfType(typeof(StartAction));

        if(stageStart) 
        {
            stageStart.Play();
            ReplayLogic.instance.StageStarted = true;
        }
    }
}
