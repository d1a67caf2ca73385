/*
 * Records its starting local and world pose and a hash in Awake, then applies a SceneNode's pose
 * in PassData.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

public class JSONPositioner : MonoBehaviour
{
    [HideInInspector]
    public Vector3 finalPos;
    [HideInInspector]
    public Vector3 worldPos;
    [HideInInspector]
    public Vector3 finalEulerAngle;
    [HideInInspector]
    public string Hash = "";

    /// <summary>
    /// The hash is fetched from HashingManager only when none is already set.
    /// </summary>
    private void Awake()
    {
        finalPos = transform.localPosition;
        worldPos = transform.position;
        finalEulerAngle = transform.localEulerAngles;
        if (Hash == "")
            Hash = HashingManager.instance.GetHash4GameObject(gameObject);
    }

    /// <summary>
    /// Null input is ignored, and any exception while applying is swallowed, keeping whatever was
    /// set before it. Positioner targets and tolerances are copied only when finalpos is
    /// non-default and a Positioner is present.
    /// </summary>
    public void PassData(SceneNode json)
    {
        if (json == null) return;
        try
        {
            transform.localRotation = json.transform.rotation;
            transform.localPosition = json.localPos;
            if (json.finalpos != default) {
                Positioner pos = GetComponent<Positioner>();
                if (pos) {
                    pos.FinalPosition = json.finalpos;
                    pos.FinalRotation = json.finalrot;
                    pos.TolerancePos = json.tolp;
                    pos.ToleranceRot = json.tolr;
                }
            }
        }
        catch (Exception)
        {

        }
    }
}
