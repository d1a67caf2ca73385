// Stand-in for the GILES level editor: the hierarchy panel, a list of the level's objects rebuilt on request.
using System.Collections.Generic;
using UnityEngine;

namespace GILES.Interface
{
    public class pb_Hierarchy : pb_MonoBehaviourSingleton<pb_Hierarchy>
    {
        public readonly List<GameObject> entries = new List<GameObject>();

        public void RebuildInspector()
        {
            entries.Clear();
            foreach (Transform t in pb_Scene.instance.transform.GetComponentsInChildren<Transform>(true))
                if (t != pb_Scene.instance.transform)
                    entries.Add(t.gameObject);
        }
    }
}
