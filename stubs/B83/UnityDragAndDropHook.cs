// Stand-in for the Windows file-drop hook (B83.Win32): while installed, files a host drops on the window are passed to OnDroppedFiles.
using System.Collections.Generic;

namespace B83.Win32
{
    public struct POINT
    {
        public int x, y;

        public POINT(int aX, int aY)
        {
            x = aX;
            y = aY;
        }
    }

    public delegate void DroppedFilesEvent(List<string> aPathNames, POINT aDropPoint);

    public static class UnityDragAndDropHook
    {
        static bool installed;

        public static event DroppedFilesEvent OnDroppedFiles;

        public static void InstallHook()
        {
            installed = true;
        }

        public static void UninstallHook()
        {
            installed = false;
        }

        // The stand-in's own: a host drops files on the window at a point.
        public static void Drop(List<string> files, POINT point)
        {
            if (installed)
            {
                OnDroppedFiles?.Invoke(files, point);
            }
        }
    }
}
