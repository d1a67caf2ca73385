/*
 * Builds SHA-256 hex identifiers for scene objects from their name, child count, local pose, first
 * child and parent. It records every stored identifier so that two objects yielding the same text
 * get different hashes, by appending "0" until the key is new. GetGOFromHash looks an identifier
 * up among HashHolder components by current or old hash.
 */
using GILES;
using System.Collections;
using System.Text;
using UnityEngine;

public class HashingManager : pb_MonoBehaviourSingleton<HashingManager>
{
    Hashtable hashes = new Hashtable();

    public void ClearHashTable()
    {
        hashes.Clear();
    }

    /// <summary>
    /// Get hash of gameobject based on its name, rotation, localposition, child count
    /// </summary>
    /// <param name="go">GameObject for hashing</param>
    /// <returns></returns>
    public string GetHash4GameObject(GameObject go, bool doNotStore = false)
    {
        string hash = go.name;
        hash += go.transform.childCount;
        // F3 rounds to three decimals, and replacing ',' gives the same text whatever decimal
        // separator the culture uses.
        hash += go.transform.localRotation.ToString("F3").Replace(',', '.');
        hash += go.transform.localPosition.ToString("F3").Replace(',', '.');
        if (go.transform.childCount > 0)
        {
            // Only the first child is included, recursively, with doNotStore set so child hashes
            // are not recorded.
            hash += GetHash4GameObject(go.transform.GetChild(0).gameObject, true);
        }
        if (go.transform.parent != null)
        {
            hash += go.transform.parent.name;
            hash += go.transform.parent.localPosition.ToString("F3").Replace(',', '.');
        }
        bool hashReady = false;
        // Hashtable.Add throws on a duplicate key, so an identical object gets a "0" appended and
        // is rehashed until the hash is unused. With doNotStore set the loop ends on the first
        // pass.
        while (!hashReady)
        {
            try
            {
                if (!doNotStore)
                {
                    hashes.Add(GetHashString(hash), GetHashString(hash));
                }
                hashReady = true;
            }
            catch (System.Exception)
            {
                hash += "0";
            }
        }

        return GetHashString(hash);
    }
    /// <summary>
    ///  Get hash from string
    /// </summary>
    /// <param name="inputString"></param>
    /// <returns></returns>
    public static byte[] GetHash(string inputString)
    {
        using (System.Security.Cryptography.HashAlgorithm algorithm = System.Security.Cryptography.SHA256.Create())
            return algorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(inputString));
    }

    public GameObject GetGOFromHash(string hash)
    {
        // Passing true includes inactive objects. Current hashes are searched first; the old hash
        // is only a fallback.
        var parts = FindObjectsOfType<HashHolder>(true);
        foreach (var item in parts)
        {
            if (item.Hash == hash)
            {
                return item.gameObject;
            }
        }
        foreach (var item in parts)
        {
            if (item.oldLoadedHash == hash)
            {
                // A match on the old hash is adopted as the current Hash, so later lookups hit the
                // first loop.
                item.gameObject.GetComponent<HashHolder>().Hash = item.oldLoadedHash;
                return item.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Get hash from string
    /// </summary>
    /// <param name="inputString"></param>
    /// <returns></returns>
    public static string GetHashString(string inputString)
    {
        StringBuilder sb = new StringBuilder();
        foreach (byte b in GetHash(inputString))
            sb.Append(b.ToString("X2"));

        return sb.ToString();
    }
}
