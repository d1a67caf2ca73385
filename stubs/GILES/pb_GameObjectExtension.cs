// Stand-in for the GILES level editor: GameObject extension methods.
using UnityEngine;

namespace GILES
{
    public static class pb_GameObjectExtension
    {
        public static T DemandComponent<T>(this GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            return component != null ? component : go.AddComponent<T>();
        }
    }
}
