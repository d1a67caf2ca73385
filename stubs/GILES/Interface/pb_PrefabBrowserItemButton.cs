// Stand-in for the GILES level editor: a prefab browser entry; it shows a preview of its asset and spawns it into the level.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GILES.Interface
{
    public class pb_PrefabBrowserItemButton : Button, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject asset;
        public string fullFilePath = "";
        public bool forceRender;
        public RawImage previewImg;
        public RawImage previewComponent;

        public void Initialize(bool render)
        {
            if (previewComponent == null)
                previewComponent = previewImg != null ? previewImg : pb_ObjectUtility.AddChild(gameObject).AddComponent<RawImage>();
            if (render)
                RenderPreview();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (previewComponent != null && (previewComponent.texture == null || forceRender))
                RenderPreview();
        }

        // The preview stays as rendered when the pointer leaves.
        public void OnPointerExit(PointerEventData eventData) { }

        // No renderer here: pictures and videos show their own texture, anything else a blank preview.
        private void RenderPreview()
        {
            if (asset == null)
                return;
            RawImage image = asset.GetComponentInChildren<RawImage>(true);
            previewComponent.texture = image != null && image.texture != null ? image.texture : new Texture2D(64, 64);
        }

        public void Instantiate()
        {
            GameObject go = UnityEngine.Object.Instantiate(asset, pb_Scene.instance.transform);
            go.SetActive(true);
            pb_Selection.SetSelection(go);
            pb_Scene.instance.OnObjectInstantiated?.Invoke(go);
        }
    }
}
