// Stand-in for the GILES level editor: the file dialog; a run or test picks the file with Choose(path) and the listeners get it.
using System;
using System.IO;
using UnityEngine;

namespace GILES.Interface
{
    public class pb_FileDialog : MonoBehaviour
    {
        public bool isFileBrowser;
        public string filePattern = "*";
        public string currentDirectory { get; private set; } = "";

        private Action<string> onSave;

        public void SetDirectory(string directory)
        {
            currentDirectory = directory;
        }

        public void AddOnSaveListener(Action<string> listener)
        {
            onSave += listener;
        }

        // The stand-in's own: the user picks or types a file (relative to the current directory) and confirms.
        public void Choose(string path)
        {
            onSave?.Invoke(Path.Combine(currentDirectory ?? "", path));
        }
    }
}
