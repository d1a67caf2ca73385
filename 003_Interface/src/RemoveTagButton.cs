/*
 * Removes the tag named by its child label from the stored tags, then destroys itself.
 */
using GILES;
using UnityEngine;
using UnityEngine.UI;

public class RemoveTagButton : MonoBehaviour
{
    public void RemoveThis()
    {
        PropertiesHelper.instance.RemoveTag(GetComponentInChildren<Text>().text);
        Destroy(gameObject);
    }
}
