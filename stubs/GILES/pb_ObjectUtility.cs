// Stand-in for the GILES level editor: object helpers.
using UnityEngine;

namespace GILES
{
    public static class pb_ObjectUtility
    {
        public static GameObject AddChild(GameObject parent)
        {
            GameObject child = parent.transform is RectTransform ? new GameObject("New Game Object", typeof(RectTransform)) : new GameObject();
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
