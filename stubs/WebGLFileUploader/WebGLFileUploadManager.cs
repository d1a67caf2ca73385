// Stand-in for WebGLFileUploader: the browser upload result and the manager's upload event (no browser here, so nothing uploads).
using System;

namespace WebGLFileUploader
{
    public class UploadedFileInfoV2
    {
        public string name;
        public bool isSuccess;
        public string filePath;
    }

    public static class WebGLFileUploadManager
    {
        public static event Action<UploadedFileInfoV2[]> onFileUploaded;

        public static void Dispose()
        {
            onFileUploaded = null;
        }
    }
}
