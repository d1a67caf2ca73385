using UnityEngine;
using NaughtyAttributes;

public class StartStageOnLoad : MonoBehaviour
{
    public string levelName;
    public string stageJson;
    public string lastLevelName;

    // Start is called before the first frame update
    void Start()
    {
        // Survives scene loads, so its level and stage strings stay readable in later scenes.
        DontDestroyOnLoad(this);
    }
}
