/*
 * Loads models at runtime through TriLib, either from a URL or from bytes already in memory.
 * ModelFromURL downloads the file through NetworkManager and passes the bytes to LoadFromMemory.
 * LoadFromMemory instantiates the model under the scene root or a wrapper, names it, attaches tag,
 * rename and upload-record components, and can register it with the prefab browser given through
 * PassPrefabBrowser. ComponentAdder walks the hierarchy and adds colliders. Either it adds convex
 * mesh colliders plus a white default texture and an ink canvas, or it runs VHACD decomposition on
 * background threads that OnDestroy aborts.
 */
using System.Collections.Generic;
using Es.InkPainter;
using GILES;
using GILES.Interface;
using TriLib;
using UnityEngine;

public class RuntimeTriLibLoader : MonoBehaviour
{
    /// <summary>
    /// Null until PassPrefabBrowser is called; the null-conditional call below then skips browser
    /// registration.
    /// </summary>
    private pb_PrefabBrowser pb;

    public void PassPrefabBrowser(pb_PrefabBrowser value)
    {
        pb = value;
    }

    public void ModelFromURL(string url, bool modelEditor = false)
    {
        StartCoroutine(NetworkManager.instance.GetFile(url, data =>
        {
            // The model editor edits the model, kept out of the browser, under a wrapper of the same name that holds its vertex handles.
            GameObject wrapper = modelEditor ? new GameObject(url) : null;
            // In model-editor mode the model is parented to the wrapper and kept out of the prefab
            // browser.
            LoadFromMemory(data, url, wrapper, false, !modelEditor);
            if (modelEditor)
                ModelEditorLogicManager.instance.currentModel = wrapper.AddComponent<MeshInfo>().gameObject;
        }));
    }

    /// <summary>
    /// Loads a model through TriLib under the scene root, or under wrapper if one is given; load
    /// errors are shown in a popup. The model goes into the prefab browser unless toBrowser is false.
    /// </summary>
    public void LoadFromMemory(byte[] data, string filename, GameObject wrapper = null, bool singleModel = false, bool toBrowser = true)
    {
        GameObject parent = pb_Scene.instance.gameObject;
        
        if (wrapper)
        {
            parent = wrapper;
        }

        using (var assetLoader = new AssetLoader())
        {
            AssetLoaderOptions assetLoaderOptions = AssetLoaderOptions.CreateInstance();
            // Cutout transparency is used, and FBX pivots are not preserved.
            assetLoaderOptions.MaterialTransparencyMode = MaterialTransparencyMode.Cutout;
            assetLoaderOptions.AdvancedConfigs.Add(AssetAdvancedConfig.CreateConfig(AssetAdvancedPropertyClassNames.FBXImportPreservePivots, false));

            GameObject gameObject = null;
            try
            {
                gameObject = assetLoader.LoadFromMemory(data, filename, assetLoaderOptions, parent, null, null, null, null, null);
            }
            catch (System.Exception e)
            {
                // On a load error the user sees the exception text, and the method returns before
                // any component is added.
                PopupManager.instance.ShowPopup("Error loading file", e.Message);
                return;
            }

            try
            {
                // Keeps the text after the last backslash, so "models\pump.fbx" becomes
                // "pump.fbx"; without a backslash LastIndexOf gives -1 and nothing is removed.
                gameObject.name = filename.Remove(0, filename.LastIndexOf("\\") + 1);
            }
            catch (System.Exception)
            {
                gameObject.name = filename;
            }
            TagCloud tc = gameObject.AddComponent<TagCloud>();
            tc.filePath = filename;
            tc.TryLoad();
            ComponentAdder(gameObject);
            gameObject.AddComponent<RenameObject>();
            UploadedFile uf = gameObject.AddComponent<UploadedFile>();
            uf.modelData = data;
            uf.fileName = filename;
            if (toBrowser)
                pb?.AddGameObject(gameObject, pb_PrefabBrowser.LoadPanel.Models, filename);
        }
    }

    /// <summary>
    /// Holds every VHACD thread started, so OnDestroy can abort those still running.
    /// </summary>
    readonly List<System.Threading.Thread> workerThreads = new List<System.Threading.Thread>();

    void ComponentAdder(GameObject go)
    {
        // The advanced path adds only VHACD and skips the default texture and InkCanvas of the
        // other path.
        if(useAdvancedColliderGeneration)
        {
            if (go.GetComponent<MeshFilter>() && !go.GetComponent<Collider>())
            {
                var vhacd = go.AddComponent<VHACD>();
                vhacd.m_parameters.InitFast();
                // Decomposition runs off the main thread, and marking it as a background thread
                // lets the process exit without waiting for it.
                System.Threading.Thread workerThread = new System.Threading.Thread(vhacd.GenerateConvexMeshes);
                workerThreads.Add(workerThread);
                workerThread.IsBackground = true;
                workerThread.Start();
            }
        }
        else
        {
            if (go.GetComponent<MeshFilter>() && !go.GetComponent<Collider>())
            {
                // Objects that already have any collider keep it unchanged.
                go.AddComponent<MeshCollider>().convex = true;
            }


            if (go.GetComponent<MeshRenderer>())
            {
                foreach (Material m in go.GetComponent<MeshRenderer>().materials)
                {
                    if (m.mainTexture == null)
                    {
                        // Materials without a texture get "2k_white" from Resources before the
                        // InkCanvas is added.
                        m.mainTexture = Resources.Load<Texture>("2k_white");
                    }
                }
                go.AddComponent<InkCanvas>();
            }
        }
        

        // Recurses into every child, so each mesh in the hierarchy is handled on its own.
        for (int i = 0; i < go.transform.childCount; i++)
        {
            ComponentAdder(go.transform.GetChild(i).gameObject);
        }
    }

    public bool useAdvancedColliderGeneration;

    private void OnDestroy()
    {
        foreach(System.Threading.Thread thread in workerThreads)
        {
            try
            {
                // Abort errors are swallowed so one failing thread does not stop the rest from
                // being aborted.
                thread.Abort();
            }
            catch (System.Exception) { }
        }
    }
}
