/*
 * Stores a NewName string set in the inspector, with no behaviour of its own.
 */
using UnityEngine;

public class RenameObject : MonoBehaviour {
    public string NewName;
}
