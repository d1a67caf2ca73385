/*
 * Caches a hash string for its GameObject and asks HashingManager on the first read while the
 * stored value is empty. The setter overrides it.
 */
using UnityEngine;

public class HashHolder : MonoBehaviour
{
    public string Hash { 
        get
        {
            if (hash == "")
            {
                hash = HashingManager.instance.GetHash4GameObject(gameObject);
            }
            return hash;
        }
        set
        {
            hash = value;
        }
    }
    [SerializeField]
    string hash = "";
    public string oldLoadedHash = "";
}
