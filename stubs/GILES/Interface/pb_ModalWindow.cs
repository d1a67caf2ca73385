// Stand-in for the GILES level editor: the modal window that holds one content object (a file dialog) with a title.
using UnityEngine;

namespace GILES.Interface
{
    public class pb_ModalWindow : pb_MonoBehaviourSingleton<pb_ModalWindow>
    {
        public string title { get; private set; } = "";
        public GameObject content { get; private set; }

        public static void SetTitle(string title)
        {
            instance.title = title;
        }

        public static void SetContent(GameObject go)
        {
            pb_ModalWindow w = instance;
            if (w.content != null && w.content != go)
                Destroy(w.content);
            w.content = go;
            go.transform.SetParent(w.transform, false);
        }

        public static void Show()
        {
            instance.gameObject.SetActive(true);
        }

        public static void Hide()
        {
            pb_ModalWindow w = instance;
            w.gameObject.SetActive(false);
            if (w.content != null)
                Destroy(w.content);
            w.content = null;
        }
    }
}
