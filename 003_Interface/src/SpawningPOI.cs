/*
 * Spawns a point-of-interest prefab through the prefab browser's button. The next object
 * instantiated afterwards becomes a child of that POI's first child.
 */
using GILES;
using GILES.Interface;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawningPOI : pb_MonoBehaviourSingleton<SpawningPOI>
{
    public bool NextSpawnIsPOI;
    public Transform SpawnParent;
    public GameObject POIPrefab;
    public void Spawn()
    {
        PopupManager.instance.ShowPopup("SETUP_POI", "SETUP_POI_TEXT");
        StartCoroutine(GetSpawnedPOI());
    }

    IEnumerator GetSpawnedPOI()
    {
        // Relies on Start having set the button's asset to POIPrefab. After one frame, the new POI
        // is read from the current selection.
        GetComponent<pb_PrefabBrowserItemButton>().Instantiate();
        yield return new WaitForEndOfFrame();
        SpawnParent = pb_Selection.activeGameObject.transform.GetChild(0).transform;
        NextSpawnIsPOI = true;
    }
    void Start()
    {
        GetComponent<pb_PrefabBrowserItemButton>().asset = POIPrefab;
        // The next object spawned after a POI goes under the POI's first child, once.
        pb_Scene.instance.OnObjectInstantiated += go =>
        {
            if (NextSpawnIsPOI)
                go.transform.SetParent(SpawnParent);
            NextSpawnIsPOI = false;
        };
    }

}
