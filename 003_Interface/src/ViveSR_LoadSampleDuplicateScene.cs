/*
 * Each frame, loads the scene named ViveSR_Sample_duplicate once SwitchSampleDuplicateScene has
 * been set, for example from the Inspector.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ViveSR_LoadSampleDuplicateScene : MonoBehaviour {

    public bool SwitchSampleDuplicateScene;
    private void LoadSampleDuplicate()
    {
        SceneManager.LoadScene("ViveSR_Sample_duplicate");
    }

    // Update is called once per frame
    void Update ()
    {
        if (SwitchSampleDuplicateScene)
        {
            LoadSampleDuplicate();
        }
	}
}
