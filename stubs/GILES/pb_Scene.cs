// Stand-in for the GILES level editor: the level root; clears, saves and loads the level and keeps the editor's tool poses.
using System.Collections.Generic;
using GILES.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GILES
{
    public class pb_Scene : pb_MonoBehaviourSingleton<pb_Scene>
    {
        public string currentLevelName = "";
        public bool editingTools { get; private set; }
        public bool editingEnvironment { get; private set; }
        // Told of each object the prefab browser spawns into the level.
        public System.Action<GameObject> OnObjectInstantiated;

        private GameObject[] tools = new GameObject[0];
        // Tool poses relative to this level root, by tool name.
        private readonly Dictionary<string, KeyValuePair<Vector3, Quaternion>> toolPoses = new Dictionary<string, KeyValuePair<Vector3, Quaternion>>();

        // The stand-in's own: the level as JSON, the text LoadLevel reads.
        public static string SaveLevel()
        {
            pb_Scene scene = instance;
            if (scene.editingTools)
                scene.StoreToolPoses();
            JObject level = pb_LevelSerializer.Save(scene.transform);
            JArray poses = new JArray();
            foreach (KeyValuePair<string, KeyValuePair<Vector3, Quaternion>> p in scene.toolPoses)
            {
                Vector3 v = p.Value.Key;
                Quaternion q = p.Value.Value;
                poses.Add(new JObject { ["name"] = p.Key, ["pos"] = new JArray(v.x, v.y, v.z), ["rot"] = new JArray(q.x, q.y, q.z, q.w) });
            }
            level["tools"] = poses;
            return level.ToString(Formatting.None);
        }

        public static void LoadLevel(string json, bool clear)
        {
            if (string.IsNullOrEmpty(json))
            {
                Debug.LogWarning("LoadLevel: no level data");
                return;
            }
            pb_Scene scene = instance;
            if (clear)
                scene.Clear();
            JObject level = JObject.Parse(json);
            foreach (JObject p in level["tools"] ?? new JArray())
            {
                JArray v = (JArray)p["pos"], q = (JArray)p["rot"];
                scene.toolPoses[(string)p["name"]] = new KeyValuePair<Vector3, Quaternion>(
                    new Vector3((float)v[0], (float)v[1], (float)v[2]), new Quaternion((float)q[0], (float)q[1], (float)q[2], (float)q[3]));
            }
            pb_LevelSerializer.Load(scene.transform, level);
            scene.RepositionTools();
        }

        public void Clear()
        {
            foreach (Transform child in transform)
                DestroyImmediate(child.gameObject);
        }

        public void EditToolsToggle(GameObject[] tools)
        {
            this.tools = tools ?? new GameObject[0];
            editingTools = !editingTools;
            if (!editingTools)
                StoreToolPoses();
        }

        public void EditEnvironmentToggle()
        {
            editingEnvironment = !editingEnvironment;
        }

        public void RepositionTools()
        {
            foreach (KeyValuePair<string, KeyValuePair<Vector3, Quaternion>> p in toolPoses)
            {
                GameObject tool = System.Array.Find(tools, t => t != null && t.name == p.Key);
                if (tool == null)
                    tool = GameObject.Find(p.Key);
                if (tool == null)
                    continue;
                tool.transform.position = transform.TransformPoint(p.Value.Key);
                tool.transform.rotation = transform.rotation * p.Value.Value;
            }
        }

        private void StoreToolPoses()
        {
            foreach (GameObject tool in tools)
                if (tool != null)
                    toolPoses[tool.name] = new KeyValuePair<Vector3, Quaternion>(
                        transform.InverseTransformPoint(tool.transform.position), Quaternion.Inverse(transform.rotation) * tool.transform.rotation);
        }
    }
}
