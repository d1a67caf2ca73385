/*
 * Inspector button that gives teszt a NeuroTag and swaps its material for standardNeuro while
 * keeping the old colour. Once the tag exists, it does nothing.
 */
using UnityEngine;
using NaughtyAttributes;
using NextMind.NeuroTags;

public class NeuroMatManager : MonoBehaviour
{
    public GameObject teszt;
    public Material standardNeuro;

    void Start()
    {
    }

    [ButtonAttribute]
    private void ToggleMatChange()
    {
        if (!this.teszt.GetComponent<NeuroTag>())
        {
            teszt.AddComponent<NeuroTag>();
            var r = this.teszt.GetComponent<MeshRenderer>();
            var color = r.material.color;
            r.material = this.standardNeuro;
            r.material.color = color;
        }
    }
}
