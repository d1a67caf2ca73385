using UnityEngine;

/// <summary>
/// Loads a model from the URL given in the browser cookies (WebGL)
/// </summary>
public class WebGLModelLoader : MonoBehaviour
{
    public bool modelEditor; 
    void Start()
    {
        string fileName = HttpCookie.GetCookie("modelURL");
        string base_URL = HttpCookie.GetCookie("baseURL");
        // An empty baseURL cookie keeps the NetworkManager's preset url.
        if(base_URL != "")
        {
            NetworkManager.instance.url = base_URL;
        }

        Debug.Log("trying to load file name: '"+fileName+"' from base: '"+base_URL+"'");
        // Expects exactly one RuntimeTriLibLoader in the scene.
        FindObjectOfType<RuntimeTriLibLoader>().ModelFromURL(fileName, modelEditor);
    }
}
