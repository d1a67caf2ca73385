// Stand-in for the GILES level editor: the editor's selection of scene objects; a run or test selects through it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GILES
{
    public class pb_Selection : pb_MonoBehaviourSingleton<pb_Selection>
    {
        private readonly List<GameObject> selected = new List<GameObject>();

        public event Action<IEnumerable<GameObject>> OnRemovedFromSelection;

        public static GameObject activeGameObject
        {
            get
            {
                foreach (GameObject go in instance.selected)
                    if (go != null) return go;
                return null;
            }
        }

        public static void AddOnRemovedFromSelectionListener(Action<IEnumerable<GameObject>> listener)
        {
            instance.OnRemovedFromSelection += listener;
        }

        public static void Clear()
        {
            pb_Selection s = instance;
            if (s.selected.Count == 0)
                return;
            List<GameObject> removed = new List<GameObject>(s.selected);
            s.selected.Clear();
            s.OnRemovedFromSelection?.Invoke(removed);
        }

        public static void SetSelection(GameObject go)
        {
            Clear();
            AddToSelection(go);
        }

        public static void AddToSelection(GameObject go)
        {
            if (go != null && !instance.selected.Contains(go))
                instance.selected.Add(go);
        }
    }
}
