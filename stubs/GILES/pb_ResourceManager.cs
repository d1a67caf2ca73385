// Stand-in for the GILES level editor: the built-in level editor prefabs (engine resources under "Level Editor Prefabs/").
using System.Collections.Generic;
using UnityEngine;

namespace GILES
{
    public static class pb_ResourceManager
    {
        public static IEnumerable<T> LoadAll<T>() where T : Object
        {
            return Resources.LoadAll<T>("Level Editor Prefabs");
        }
    }
}
