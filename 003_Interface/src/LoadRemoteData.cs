/*
 * Half a second after start, parses sceneJson with Newtonsoft into a SceneNode tree. It then gives
 * every JSONPositioner in the scene the node whose hash equals its Hash, found by a depth-first
 * search from the root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

public class LoadRemoteData : MonoBehaviour
{
    public string sceneJson = "";
    void Start()
    {
        StartCoroutine( LoadPos());
    }
IEnumerator LoadPos()
{
    yield return new WaitForSeconds(0.5f);

    SceneNode node = JsonConvert.DeserializeObject<SceneNode>(sceneJson);
    
    foreach (JSONPositioner p in FindObjectsOfType<JSONPositioner>())
    {
        try
        {                
            // Any exception from the search or from PassData is swallowed for that positioner, and
            // the loop moves on to the next one.
            p.PassData(FindHash(node, p.Hash));
        }
        catch (Exception)
        {
            
        }
    }   
    yield return null; 
}

    [CanBeNull]
    private SceneNode FindHash(SceneNode root, string hash)
    {
        if (hash == root.hash)
            return root;        
        SceneNode result = null;
        
        
        foreach (SceneNode c in root.children)
        {
            result = FindHash(c, hash);
            if (result != null)
                return result;
        }

        return result;
    }
    void Update()
    {
        
    }
}


/// <summary>
/// Matches the JSON node layout by field name, and children nest to form the tree.
/// </summary>
[System.Serializable]

public class SceneNode
{
    public string name;
    public string hash;
    public int stage;
    public int holderIndex;
    public Vector3 finalpos;
    public Vector3 finalrot;
    public Vector3 finalfwd;
    public Vector3 finalrgt;
    public Vector3 final_up;
    public float tolp;
    public float tolr;
    public JSONTransform transform;
    public Vector3 localPos;

    public List<SceneNode> children;

}

[System.Serializable]
public class JSONTransform
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;
}
