using UnityEngine;
using NaughtyAttributes;

public class StartStageOnLoad : MonoBehaviour
{
    public string levelName;
    public string stageJson;
    public string lastLevelName;

    // Awake runs at once, before the scene load that its creator requests in the same frame
    void Awake()
    {
        // Survives scene loads, so its level and stage strings stay readable in later scenes.
        DontDestroyOnLoad(this);
    }
}
