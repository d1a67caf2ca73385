/*
 * Keeps one manager across scene loads. The first to wake is kept and renamed, and any later copy
 * destroys its whole game object.
 */
using UnityEngine;
using Vive.Plugin.SR;

public class ViveSR_SRworkManager : MonoBehaviour {

    static ViveSR_SRworkManager instance = null;

    void Awake ()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
            name = "[SRwork_FrameWork]";
        }     
        else
        {
            if (this != instance)
            { 
                Destroy(gameObject);
            }
        }
    }
}
