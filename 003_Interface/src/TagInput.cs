/*
 * Adds the edited text as a new, saved tag, then destroys itself.
 */
using GILES;
using UnityEngine;

public class TagInput : MonoBehaviour
{
    public void OnEndEdit(string value)
    {
        PropertiesHelper.instance.AddTag(value, true);
        Destroy(gameObject);
    }
}
