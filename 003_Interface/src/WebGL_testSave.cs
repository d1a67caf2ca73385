/*
 * Public method that calls TestSave on the first MeshInfo found in the scene.
 */
using UnityEngine;

public class WebGL_testSave : MonoBehaviour
{
    public void ASD()
    {
        FindObjectOfType<MeshInfo>().TestSave();
    }
}
