/*
 * Passes two materials and a skinned mesh renderer to the ModelRenderer on the same object at
 * Start, then forwards colour changes to it without the second option.
 */
using UnityEngine;
using ViveHandTracking;
using NaughtyAttributes;

public class HandColorer : MonoBehaviour
{
    public SkinnedMeshRenderer smr;
    public Material alpha;
    public Material standard;
    private ModelRenderer mr;

    void Start()
    {
        mr = GetComponent<ModelRenderer>();
        mr.SetMaterials(alpha, standard);
        mr.SetSMR(smr);
    }

    public void ChangeColor(Color value)
    {
        mr.ChangeColor(value, false);
    }

    /// <summary>
    /// Inspector button that calls ChangeColor with red.
    /// </summary>
    [Button]
    void teszt()
    {
        ChangeColor(Color.red);
    }
}
