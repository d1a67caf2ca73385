/*
 * Each frame, loads the scene named ViveSR_Sample once SwitchSampleScene is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ViveSR_LoadSampleScene: MonoBehaviour {
    
    public bool SwitchSampleScene;
    private void LoadSample()
    {
        SceneManager.LoadScene("ViveSR_Sample");
    }

    // Update is called once per frame
    void Update ()
    {
        if (SwitchSampleScene)
        {
            LoadSample();
        }
	}
}
