using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the asset in previewImage through a camera of its own, kept under PreviewCamerasHolder.
/// The camera frames the asset's bounds from above front right. A live preview follows the asset
/// every frame; otherwise the camera renders once per (re)initialisation.
/// </summary>
public class GameObjectPreview : MonoBehaviour
{
    public GameObject asset;
    public RawImage previewImage;

    private Camera previewCamera;
    private bool live;

    /// <summary>
    /// A preview enabled with an asset starts fresh.
    /// </summary>
    private void OnEnable()
    {
        if (asset)
        {
            Initialize();
        }
    }

    private void OnDisable()
    {
        if (previewCamera)
        {
            previewCamera.enabled = false;
        }
    }

    private void OnDestroy()
    {
        if (previewCamera)
        {
            Destroy(previewCamera.gameObject);
        }
    }

    public void Initialize(bool live = true)
    {
        this.live = live;
        if (!previewCamera)
        {
            previewCamera = new GameObject(name + "_preview").AddComponent<Camera>();
            if (PreviewCamerasHolder.instance)
            {
                previewCamera.transform.SetParent(PreviewCamerasHolder.instance.holderTransform, false);
            }
            previewCamera.targetTexture = new RenderTexture(256, 256, 16);
        }
        previewImage.texture = previewCamera.targetTexture;
        ReInitialize();
    }

    /// <summary>
    /// Frames the current asset again, for example after it was swapped.
    /// </summary>
    public void ReInitialize()
    {
        if (!previewCamera)
        {
            Initialize(live);
            return;
        }
        if (!asset)
        {
            return;
        }
        Frame();
        previewCamera.enabled = live;
        if (!live)
        {
            previewCamera.Render();
        }
    }

    private void LateUpdate()
    {
        if (live && asset && previewCamera)
        {
            Frame();
        }
    }

    private void Frame()
    {
        Bounds bounds = new Bounds(asset.transform.position, Vector3.zero);
        foreach (Renderer r in asset.GetComponentsInChildren<Renderer>())
        {
            bounds.Encapsulate(r.bounds);
        }
        // At this distance a sphere around the bounds just fills the view.
        float distance = Mathf.Max(bounds.extents.magnitude, 0.1f) / Mathf.Sin(previewCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        previewCamera.transform.position = bounds.center + new Vector3(1f, 1f, -1f).normalized * distance;
        previewCamera.transform.LookAt(bounds.center);
    }
}
