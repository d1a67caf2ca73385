/*
 * Imports files into the editor's prefab browser from three kinds of input: local paths from
 * native drag-and-drop or the inspector test buttons, WebGL upload results, and byte arrays with a
 * name handed to OnFileData. OnFiles and OnFileData both switch on the lowercased text after the
 * last dot. For most kinds they store the file in a matching StreamingAssets subfolder when no
 * file of that name is there yet, build a GameObject for it (RawImage picture, VideoPlayer into a
 * RenderTexture, NAudioPlayer, TextMeshPro help panel, quiz holder), register it with
 * pb_PrefabBrowser and park it under the hidden paretnObject. Asset bundles and models go to the
 * prefab browser or the TriLib loader instead. ThreadedLoad feeds lists and folders to OnFiles
 * across frames, and LateRebuild refreshes the inspector and browser buttons once no batch is
 * loading. Start must run before any import, because it creates paretnObject and looks up the
 * loaders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using B83.Win32;
using GILES;
using GILES.Interface;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using WebGLFileUploader;

public class FileDragAndDrop : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so other scripts reach the importer through it; if several instances
    /// exist, the one whose Start ran last is kept.
    /// </summary>
    public static FileDragAndDrop instance;

    /// <summary>
    /// Path handed to OnFiles by the LoadThis inspector button.
    /// </summary>
    public string DebugLoadThis = "";
    public pb_PrefabBrowser prefabBrowser;
    /// <summary>
    /// Both loaders are looked up on the object named "RuntimeTriLibLoader"; either stays null if
    /// that object or component is missing, and model imports are then skipped.
    /// </summary>
    RuntimeTriLibLoader trlib;
    RuntimeCADLoader cadLoader;
    /// <summary>
    /// True while an outer ThreadedLoad batch runs; LateRebuild exits at once while it is set, so
    /// the batch rebuilds only once, at its end.
    /// </summary>
    bool isLoading;
    /// <summary>
    /// Inactive container for imported templates, keeping them out of the visible scene; ModLoader
    /// also finds its source model here by child name.
    /// </summary>
    internal GameObject paretnObject;

    void Start()
    {
        // Directory.CreateDirectory does nothing for folders that already exist, so these calls
        // are safe to repeat on every start.
        instance = this;
        paretnObject = new GameObject("uploaded objects");
        paretnObject.SetActive(false);
        trlib = GameObject.Find("RuntimeTriLibLoader")?.GetComponent<RuntimeTriLibLoader>();
        cadLoader = GameObject.Find("RuntimeTriLibLoader")?.GetComponent<RuntimeCADLoader>();
        if (trlib)
        {
            trlib.PassPrefabBrowser(prefabBrowser);
        }
        Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "helps"));
        Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "models"));
        Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "pictures"));
        Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "quizes"));
        Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "sounds"));
        Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "videos"));
    }
    /// <summary>
    /// Drops only arrive while the component is enabled; OnDisable removes both the hook and the
    /// handler again.
    /// </summary>
    private void OnEnable()
    {
        UnityDragAndDropHook.InstallHook();
        UnityDragAndDropHook.OnDroppedFiles += OnFiles;
    }

    private void OnDestroy()
    {
        // Detaches the upload callback and releases the WebGL uploader when the component is
        // destroyed.
        WebGLFileUploadManager.onFileUploaded -= OnFileUploaded;
        WebGLFileUploadManager.Dispose();
    }
    private void OnDisable()
    {
        UnityDragAndDropHook.UninstallHook();
        UnityDragAndDropHook.OnDroppedFiles -= OnFiles;
    }

    /// <summary>
    /// Runs as a coroutine on the main thread, handing each path to OnFiles and yielding a frame
    /// every second entry so a large batch doesn't freeze one frame. With five files it yields
    /// before the second and fourth. A folder is expanded one level, because Directory.GetFiles
    /// lists only the files directly inside it, so its subfolders are not visited.
    /// </summary>
    public IEnumerator ThreadedLoad(List<string> aFiles, bool recursive = false)
    {
        isLoading = true;
        LoadingManager.instance.SetLoading();
        LoadingManager.instance.ShowWindow();
        // The byte wraps from 255 to 0, and 0 is even, so the yield-every-second-entry pattern
        // survives lists longer than 255.
        byte loadbalance = 0;
        foreach (var aFile in aFiles)
        {
            if (++loadbalance % 2 == 0)
            {
                yield return new WaitForEndOfFrame();
            }

            if (Directory.Exists(aFile))
            {
                // The nested call gets recursive = true so it returns before clearing isLoading or
                // starting a rebuild; only the outermost call finishes the batch.
                yield return ThreadedLoad(Directory.GetFiles(aFile).ToList(), true);
            }
            else
            {
                // POINT(-1, -1) marks a batch load: OnFiles then skips its own rebuild and the
                // unsupported-file popup, and trlib receives false as its last argument.
                OnFiles(new List<string>() { aFile }, new B83.Win32.POINT(-1, -1));
            }
        }
        if (recursive)
            yield break;
        // Waits a frame and clears isLoading before starting LateRebuild, since LateRebuild would
        // bail out immediately while isLoading is still true. This coroutine is not stored in
        // lateRebuild, so StartLateRebuild cannot cancel it.
        yield return new WaitForEndOfFrame();
        isLoading = false;
        StartCoroutine(LateRebuild());
    }

    /// <summary>
    /// An empty result array is treated as a failed upload. Each successful entry is otherwise
    /// passed to OnFiles as an interactive drop, so it gets its own rebuild and popups.
    /// </summary>
    private void OnFileUploaded(UploadedFileInfoV2[] result)
    {
        // Show the uploaded file information.
        if (result.Length == 0) // File Upload Error!
        {
            UnityEngine.Debug.Log("File upload Error!");
            PopupManager.instance.ShowPopup("UPLOAD_ERROR", "UPLOAD_ERROR_TEXT");
            LoadingManager.instance.HideWindow();
        }
        else
        {
            UnityEngine.Debug.Log("File upload success!" + " (result.Length: " + result.Length + ")");
            foreach (var file in result)
            {
                UnityEngine.Debug.Log(string.Format("{0}|{1}", file.name, file.isSuccess));
                if (file.isSuccess)
                {
                    // OnFiles takes file names from after the last backslash, so forward slashes
                    // are turned into backslashes first: "a/b/c.png" becomes "a\b\c.png", giving
                    // the name "c.png".
                    OnFiles(new List<string>() { file.filePath.Replace('/','\\') }, new B83.Win32.POINT(1, 1));
                }
            }
        }
    }

    /// <summary>
    /// Paths are expected with backslash separators. With no dot in the path, LastIndexOf returns
    /// -1 and the whole lowercased path becomes the "extension", which lands in the default branch.
    /// aPos.x == -1 means a batch call from ThreadedLoad; any other value is treated as an
    /// interactive drop.
    /// </summary>
    public void OnFiles(List<string> aFiles, POINT aPos)
    {
        LoadingManager.instance.SetLoading();
        LoadingManager.instance.ShowWindow();
        foreach (var aFile in aFiles)
        {
            string Extension = aFile.Substring(aFile.LastIndexOf('.') + 1).ToLower();
            switch (Extension)
            {
                case "assetbundle":
                    // Bundles are loaded straight from the source file and are not copied into
                    // StreamingAssets.
                    AssetBundle bundle = AssetBundle.LoadFromMemory(File.ReadAllBytes(aFile));
                    prefabBrowser.AddBundle(bundle);
                    break;
                case "png":
                case "jpg":
                case "jpeg":
                case "bmp":
                    // Copies only when no picture of that name is stored yet. The image is then
                    // read back from the stored copy, so an earlier file with the same name wins
                    // over the dropped one.
                    if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "pictures", aFile.Substring(aFile.LastIndexOf(@"\") + 1))))
                    {
                        File.Copy(aFile, Path.Combine(Application.streamingAssetsPath, "pictures", aFile.Substring(aFile.LastIndexOf(@"\") + 1)));
                    }
                    GameObject go = new GameObject(aFile.Substring(aFile.LastIndexOf(@"\") + 1));
                    RawImage ri2 = go.AddComponent<RawImage>();
                    go.AddComponent<Canvas>();
                    // The RawImage brought in a RectTransform; it is sized 1×1 here.
                    go.GetComponent<RectTransform>().sizeDelta = Vector2.one;
                    // The 1×1 size is a placeholder; LoadImage resizes the texture to the decoded
                    // image's dimensions.
                    Texture2D tex = new Texture2D(1, 1);
                    byte[] picData = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "pictures", aFile.Substring(aFile.LastIndexOf(@"\") + 1)));
                    tex.LoadImage(picData);
                    ri2.texture = tex;
                    TagCloud tagsp = go.AddComponent<TagCloud>();
                    tagsp.filePath = Path.Combine(Application.streamingAssetsPath, "pictures", aFile.Substring(aFile.LastIndexOf(@"\") + 1));
                    tagsp.TryLoad();
                    UploadedFile uf = go.AddComponent<UploadedFile>();
                    uf.modelData = picData;
                    uf.fileName = aFile.Substring(aFile.LastIndexOf(@"\") + 1);
                    go.AddComponent<RenameObject>();
                    prefabBrowser.AddGameObject(go, pb_PrefabBrowser.LoadPanel.Pictures, Path.Combine(Application.streamingAssetsPath, "pictures", aFile.Substring(aFile.LastIndexOf(@"\") + 1)));
                    // worldPositionStays = true keeps the object's world placement while moving it
                    // under the inactive container, which also hides it.
                    go.transform.SetParent(paretnObject.transform, true);
                    break;
                case "mp4":
                    // Like pictures, an existing stored video of the same name is kept, and the
                    // player reads from the stored path, not the source.
                    if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "videos", aFile.Substring(aFile.LastIndexOf(@"\") + 1))))
                    {
                        File.Copy(aFile, Path.Combine(Application.streamingAssetsPath, "videos", aFile.Substring(aFile.LastIndexOf(@"\") + 1)));
                    }
                    GameObject go2 = new GameObject(aFile.Substring(aFile.LastIndexOf(@"\") + 1));
                    VideoPlayer video = go2.AddComponent<VideoPlayer>();
                    video.url = Path.Combine(Application.streamingAssetsPath, "videos", aFile.Substring(aFile.LastIndexOf(@"\") + 1));
                    video.isLooping = true;
                    video.playOnAwake = true;
                    // 512×512 target with no depth buffer; the VideoPlayer renders into it and the
                    // RawImage displays it.
                    RenderTexture renderTexture = new RenderTexture(512, 512, 0);
                    go2.AddComponent<Canvas>();
                    go2.AddComponent<RawImage>().texture = renderTexture;
                    video.renderMode = VideoRenderMode.RenderTexture;
                    video.targetTexture = renderTexture;
                    TagCloud tags = go2.AddComponent<TagCloud>();
                    tags.filePath = video.url;
                    tags.TryLoad();
                    UploadedFile uf2 = go2.AddComponent<UploadedFile>();
                    // The raw bytes come from the source file; the backslash-to-slash swap still
                    // names the same file on Windows.
                    uf2.modelData = File.ReadAllBytes(aFile.Replace('\\', '/'));
                    uf2.fileName = aFile.Substring(aFile.LastIndexOf(@"\") + 1);
                    go2.AddComponent<RenameObject>();
                    go2.GetComponent<RectTransform>().sizeDelta = Vector2.one;
                    prefabBrowser.AddGameObject(go2, pb_PrefabBrowser.LoadPanel.Videos, video.url);
                    go2.transform.SetParent(paretnObject.transform, true);
                    break;
                case "mp3":
                case "wav":
                    if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "sounds", aFile.Substring(aFile.LastIndexOf(@"\") + 1))))
                    {
                        File.Copy(aFile, Path.Combine(Application.streamingAssetsPath, "sounds", aFile.Substring(aFile.LastIndexOf(@"\") + 1)));
                    }
                    string soundPath = Path.Combine(Application.streamingAssetsPath, "sounds", aFile.Substring(aFile.LastIndexOf(@"\") + 1));
                    // Object name is the part of the stored path after its last backslash, i.e.
                    // the bare file name.
                    GameObject go3 = new GameObject(soundPath.Substring(soundPath.LastIndexOf(@"\") + 1));

                    go3.layer = 9;
                    NAudioPlayer audio = go3.AddComponent<NAudioPlayer>();
                    audio.SetFilePath(soundPath);
                    TagCloud tags2 = go3.AddComponent<TagCloud>();
                    tags2.filePath = soundPath;
                    tags2.TryLoad();
                    go3.AddComponent<RenameObject>();
                    prefabBrowser.AddGameObject(go3, pb_PrefabBrowser.LoadPanel.Sounds, soundPath);
                    go3.transform.SetParent(paretnObject.transform, true);
                    break;
                case "3d":
                case "3ds":
                case "3mf":
                case "ac":
                case "ac3d":
                case "acc":
                case "amf":
                case "amj":
                case "ase":
                case "ask":
                case "b3d":
                case "blend":
                case "bvh":
                case "cob":
                case "dae":
                case "dxf":
                case "enff":
                case "fbx":
                case "gltf":
                case "glb":
                case "ifc":
                case "irr":
                case "irrmesh":
                case "lwo":
                case "lws":
                case "lxo":
                case "md2":
                case "md3":
                case "md5":
                case "mdc":
                case "mdl":
                case "mesh":
                case "xml":
                case "mot":
                case "ms3d":
                case "ndo":
                case "nff":
                case "obj":
                case "off":
                case "ogex":
                case "ply":
                case "pmx":
                case "prj":
                case "q3o":
                case "q3s":
                case "raw":
                case "scn":
                case "sib":
                case "smd":
                case "stl":
                case "ter":
                case "uc":
                case "vta":
                case "x":
                case "x3d":
                case "xgl":
                case "zgl":
                case "zip":
                    // Loads from the source path when some file anywhere under StreamingAssets has
                    // the same name and the same byte length as the dropped file. Otherwise the
                    // model is copied into models and loaded from there. Example: dropping a
                    // 1200-byte teapot.fbx while a 1200-byte teapot.fbx is stored loads the
                    // source; if the stored one is 900 bytes, no copy is made (File.Exists) and
                    // modelPath points to the stored 900-byte file.
                    string modelPath = aFile;
                    List<FileInfo> info = new DirectoryInfo(Application.streamingAssetsPath).EnumerateFiles(aFile.Substring(aFile.LastIndexOf(@"\") + 1), SearchOption.AllDirectories).ToList();
                    bool isTheSameFileExist = false;
                    foreach (FileInfo item in info)
                    {
                        // Enumerates the source folder by the source file name to get the dropped
                        // file's own length.
                        if (item.Length == new DirectoryInfo(Path.GetDirectoryName(aFile)).EnumerateFiles(Path.GetFileName(aFile)).First().Length)
                        {
                            isTheSameFileExist = true;
                            break;
                        }
                    }

                    if (!isTheSameFileExist || new DirectoryInfo(Application.streamingAssetsPath).EnumerateFiles(aFile.Substring(aFile.LastIndexOf(@"\") + 1), SearchOption.AllDirectories).Select(d => { return d.FullName; }).Any() == false)
                    {
                        if (!Directory.Exists(Path.Combine(Application.streamingAssetsPath, "models")))
                        {
                            Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "models"));
                        }
                        if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "models", aFile.Substring(aFile.LastIndexOf(@"\") + 1))))
                        {
                            File.Copy(aFile, Path.Combine(Application.streamingAssetsPath, "models", aFile.Substring(aFile.LastIndexOf(@"\") + 1)));
                        }
                        modelPath = Path.Combine(Application.streamingAssetsPath, "models", aFile.Substring(aFile.LastIndexOf(@"\") + 1));
                    }
                    // The final argument is true for interactive drops and false for batch loads
                    // (aPos.x == -1).
                    if (trlib)
                    {
                        trlib.LoadFromMemory(File.ReadAllBytes(modelPath), modelPath, paretnObject, aPos.x != -1);
                    }
                    break;
                case "mod":
                    // ModLoader receives the bare file name, from which it derives the model to
                    // clone.
                    ModLoader(aFile.Substring(aFile.LastIndexOf(@"\") + 1), File.ReadAllText(aFile));
                    break;
                case "hlp":
                    // Help files are copied only when the name is new, but their content is read
                    // from the source file below.
                    string helpPath = Path.Combine(Application.streamingAssetsPath, "helps", aFile.Substring(aFile.LastIndexOf(@"\") + 1));
                    if (!File.Exists(helpPath))
                        File.Copy(aFile, helpPath);
                    GameObject go4 = new GameObject(aFile.Substring(aFile.LastIndexOf(@"\") + 1));
                    TextMeshPro tmp = go4.AddComponent<TextMeshPro>();
                    string helpdata = File.ReadAllText(aFile);
                    // The first eight colon-separated fields are floats, parsed with the current
                    // culture's number format. The first four colour the text, the next four the
                    // background image. The eighth must be followed by a colon, or
                    // Convert.ToSingle also gets the text after the newline and throws. Example:
                    // "1:1:1:1:0:0:0:0.5:\nHello" gives white text "Hello" on a half-transparent
                    // black panel.
                    Color backgroundColor = new Color(Convert.ToSingle(helpdata.Split(':')[0]), Convert.ToSingle(helpdata.Split(':')[1]), Convert.ToSingle(helpdata.Split(':')[2]), Convert.ToSingle(helpdata.Split(':')[3]));
                    Color textColor = new Color(Convert.ToSingle(helpdata.Split(':')[4]), Convert.ToSingle(helpdata.Split(':')[5]), Convert.ToSingle(helpdata.Split(':')[6]), Convert.ToSingle(helpdata.Split(':')[7]));
                    tmp.color = backgroundColor;
                    // Keeps everything after the first newline as the shown text; with no newline,
                    // IndexOf gives -1 and nothing is removed.
                    tmp.text = helpdata.Remove(0, helpdata.IndexOf("\n") + 1);
                    tmp.autoSizeTextContainer = true;
                    tmp.extraPadding = true;
                    Canvas canvas = go4.AddComponent<Canvas>();
                    canvas.renderMode = RenderMode.WorldSpace;
                    MeshRenderer mr = go4.GetComponent<MeshRenderer>();
                    GameObject background = new GameObject("BG");
                    background.transform.SetParent(go4.transform);
                    // Started before the Image is added, but the coroutine first waits for the end
                    // of the frame, so the Image, its colour and the text mesh all exist when it
                    // resizes. It also registers and parents the help object, so this branch does
                    // neither itself.
                    StartCoroutine(ResizeHelpBG(mr, background, helpPath));
                    Graphic graphic = background.AddComponent<Image>();
                    // GameObject.Find returns null when no "ReferenceHelpUI" object exists, and
                    // GetComponent on null throws here.
                    graphic.material = GameObject.Find("ReferenceHelpUI").GetComponent<ReferenceSaver>().ReferenceV2;
                    graphic.color = textColor;
                    TagCloud tags3 = go4.AddComponent<TagCloud>();
                    tags3.filePath = helpPath;
                    tags3.TryLoad();
                    UploadedFile uf3 = go4.AddComponent<UploadedFile>();
                    uf3.modelData = System.Text.Encoding.UTF8.GetBytes(helpdata);
                    // Unlike the other branches, the full source path is stored as the file name.
                    uf3.fileName = aFile;
                    go4.AddComponent<RenameObject>();
                    // This scale is the 0.02 that ResizeHelpBG divides the bounds by.
                    go4.transform.localScale = Vector3.one * 0.02f;
                    break;
                case "gtag":
                    GlobalTagManager.instance.LoadData(File.ReadAllBytes(aFile));
                    break;
                case "qiz":
                    // The quiz object only carries the raw text in UploadedFile; it is not
                    // registered with the prefab browser.
                    GameObject quiz = new GameObject(aFile.Substring(aFile.LastIndexOf(@"\") + 1));
                    if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "quizes", quiz.name)))
                        File.Copy(aFile, Path.Combine(Application.streamingAssetsPath, "quizes", quiz.name));
                    string quizdata = File.ReadAllText(aFile);
                    quiz.transform.SetParent(paretnObject.transform);
                    UploadedFile uf4 = quiz.AddComponent<UploadedFile>();
                    uf4.modelData = System.Text.Encoding.UTF8.GetBytes(quizdata);
                    uf4.fileName = aFile.Substring(aFile.LastIndexOf(@"\") + 1);
                    break;
                // These kinds are recognised and ignored, without the unsupported-file popup.
                case "tag":
                    break;
                case "json":
                    break;
                case "env":
                    break;
                default:
                    // True only when the path has no dot, so the "extension" is the whole path.
                    // Example: "C:\bundles\props" is loaded as an asset bundle, while
                    // "C:\my.dir\props" yields "dir\props" and is reported as unsupported.
                    if (aFile.ToLower() == aFile.Substring(aFile.LastIndexOf(@".") + 1).ToLower())
                    {
                        AssetBundle ab2 = AssetBundle.LoadFromMemory(File.ReadAllBytes(aFile));
                        prefabBrowser.AddBundle(ab2);
                        break;
                    }
                    else if (!aFile.EndsWith(".meta"))
                    {
                        Debug.Log(aFile.Substring(aFile.LastIndexOf(@".") + 1).ToLower() + " no cases to this file");

                        // For batch loads this returns from the whole method, so later paths in
                        // the same list and the rebuild are skipped. ThreadedLoad passes one path
                        // per call.
                        if (aPos.x == -1)
                            return;

                        PopupManager.instance.ShowPopup(Macro.T("UNSUPPORTED_FILE"), Macro.T("UNSUPPORTED_FILE_TEXT"));
                    }
                    break;
            }
        }
        // Batch calls leave the rebuild to ThreadedLoad, which runs a single one after the last
        // file.
        if (aPos.x == -1)
            return;
        StartLateRebuild();
    }

    public void OpenFileUploadDialog()
    {
    }

    /// <summary>
    /// Network counterpart of OnFiles for bytes that come with a name: files are written from
    /// fileData instead of copied, and video and sound play from the URL NetworkManager builds for
    /// wsFile. It starts no LateRebuild, which is what hides the loading window shown here.
    /// Unsupported kinds always get the popup, because there is no batch flag.
    /// </summary>
    public void OnFileData(byte[] fileData, string fileName, string modified, NetworkManager.WSFile wsFile = default)
    {
        LoadingManager.instance.SetLoading();
        LoadingManager.instance.ShowWindow();
        // Path.GetFileName accepts both slash kinds, so storage names are bare even when fileName
        // carries a path; the objects themselves are named with fileName as given.
        string storedName = Path.GetFileName(fileName);
        switch (fileName.Substring(fileName.LastIndexOf('.') + 1).ToLower())
        {
            case "assetbundle":
                AssetBundle bundle = AssetBundle.LoadFromMemory(fileData);
                prefabBrowser.AddBundle(bundle);
                break;
            case "png":
            case "jpg":
            case "jpeg":
            case "bmp":
                if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "pictures", storedName)))
                {
                    File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "pictures", storedName), fileData);
                }
                GameObject go = new GameObject(fileName);
                RawImage ri2 = go.AddComponent<RawImage>();
                go.AddComponent<Canvas>();
                go.GetComponent<RectTransform>().sizeDelta = Vector2.one;
                Texture2D tex = new Texture2D(1, 1);
                // The texture is decoded from the received bytes, not from the stored file, so a
                // same-named stored picture does not replace it.
                tex.LoadImage(fileData);
                ri2.texture = tex;
                TagCloud tagsp = go.AddComponent<TagCloud>();
                tagsp.filePath = fileName;
                tagsp.TryLoad();
                UploadedFile uf = go.AddComponent<UploadedFile>();
                uf.modelData = fileData;
                uf.fileName = fileName;
                prefabBrowser.AddGameObject(go, pb_PrefabBrowser.LoadPanel.Pictures, Path.Combine(Application.streamingAssetsPath, "pictures", storedName));
                go.transform.SetParent(paretnObject.transform, true);
                break;
            case "mp4":
                if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "videos", storedName)))
                {
                    File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "videos", storedName), fileData);
                }
                GameObject go2 = new GameObject(fileName);
                VideoPlayer video = go2.AddComponent<VideoPlayer>();
                video.url = NetworkManager.instance.WSFileToUrl(wsFile);
                video.isLooping = true;
                video.playOnAwake = true;
                RenderTexture renderTexture = new RenderTexture(512, 512, 0);
                go2.AddComponent<Canvas>();
                go2.AddComponent<RawImage>().texture = renderTexture;
                video.renderMode = VideoRenderMode.RenderTexture;
                video.targetTexture = renderTexture;
                TagCloud tags = go2.AddComponent<TagCloud>();
                tags.filePath = fileName;
                tags.TryLoad();
                UploadedFile uf2 = go2.AddComponent<UploadedFile>();
                uf2.modelData = fileData;
                uf2.fileName = fileName;
                go2.GetComponent<RectTransform>().sizeDelta = Vector2.one;
                // Registered with an empty path, unlike OnFiles, which passes the stored file's
                // path.
                prefabBrowser.AddGameObject(go2, pb_PrefabBrowser.LoadPanel.Videos, "");
                go2.transform.SetParent(paretnObject.transform, true);
                break;
            case "mp3":
            case "wav":
                if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "sounds", storedName)))
                {
                    File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "sounds", storedName), fileData);
                }
                GameObject go3 = new GameObject(fileName);

                go3.layer = 9;
                NAudioPlayer audio = go3.AddComponent<NAudioPlayer>();
                audio.SetFilePath(NetworkManager.instance.WSFileToUrl(wsFile));
                TagCloud tags2 = go3.AddComponent<TagCloud>();
                tags2.filePath = fileName;
                tags2.TryLoad();
                prefabBrowser.AddGameObject(go3, pb_PrefabBrowser.LoadPanel.Sounds, "");
                go3.transform.SetParent(paretnObject.transform, true);
                break;
            case "3d":
            case "3ds":
            case "3mf":
            case "ac":
            case "ac3d":
            case "acc":
            case "amf":
            case "amj":
            case "ase":
            case "ask":
            case "b3d":
            case "blend":
            case "bvh":
            case "cob":
            case "dae":
            case "dxf":
            case "enff":
            case "fbx":
            case "gltf":
            case "glb":
            case "ifc":
            case "irr":
            case "irrmesh":
            case "lwo":
            case "lws":
            case "lxo":
            case "md2":
            case "md3":
            case "md5":
            case "mdc":
            case "mdl":
            case "mesh":
            case "xml":
            case "mot":
            case "ms3d":
            case "ndo":
            case "nff":
            case "obj":
            case "off":
            case "ogex":
            case "ply":
            case "pmx":
            case "prj":
            case "q3o":
            case "q3s":
            case "raw":
            case "scn":
            case "sib":
            case "smd":
            case "stl":
            case "ter":
            case "uc":
            case "vta":
            case "x":
            case "x3d":
            case "xgl":
            case "zgl":
            case "zip":
                if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "models", storedName)))
                {
                    File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "models", storedName), fileData);
                }
                if (trlib)
                {
                    // Models are loaded from the received bytes with false as the last argument,
                    // whether or not a stored copy already existed.
                    trlib.LoadFromMemory(fileData, fileName, paretnObject, false);
                }
                break;
            case "mod":
                ModLoader(fileName, System.Text.Encoding.UTF8.GetString(fileData));
                break;
            case "hlp":
                if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "helps", storedName)))
                {
                    File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "helps", storedName), fileData);
                }

                GameObject go4 = new GameObject(fileName);
                TextMeshPro tmp = go4.AddComponent<TextMeshPro>();
                string helpdata = System.Text.Encoding.UTF8.GetString(fileData);
                // Same eight-number header rules as the hlp branch of OnFiles, decoded from the
                // bytes as UTF-8.
                Color backgroundColor = new Color(Convert.ToSingle(helpdata.Split(':')[0]), Convert.ToSingle(helpdata.Split(':')[1]), Convert.ToSingle(helpdata.Split(':')[2]), Convert.ToSingle(helpdata.Split(':')[3]));
                Color textColor = new Color(Convert.ToSingle(helpdata.Split(':')[4]), Convert.ToSingle(helpdata.Split(':')[5]), Convert.ToSingle(helpdata.Split(':')[6]), Convert.ToSingle(helpdata.Split(':')[7]));
                tmp.color = backgroundColor;
                tmp.text = helpdata.Remove(0, helpdata.IndexOf("\n") + 1);
                tmp.autoSizeTextContainer = true;
                tmp.extraPadding = true;
                Canvas canvas = go4.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.WorldSpace;
                MeshRenderer mr = go4.GetComponent<MeshRenderer>();
                GameObject background = new GameObject("BG");
                background.transform.SetParent(go4.transform);
                StartCoroutine(ResizeHelpBG(mr, background, ""));
                Graphic graphic = background.AddComponent<Image>();
                graphic.material = GameObject.Find("ReferenceHelpUI").GetComponent<ReferenceSaver>().ReferenceV2;
                graphic.color = textColor;
                UploadedFile uf4 = go4.AddComponent<UploadedFile>();
                uf4.modelData = fileData;
                uf4.fileName = fileName;
                TagCloud tags3 = go4.AddComponent<TagCloud>();
                tags3.filePath = fileName;
                tags3.TryLoad();
                go4.transform.localScale = Vector3.one * 0.02f;
                break;
            case "gtag":
                GlobalTagManager.instance.LoadData(fileData);
                break;

            case "qiz":
                if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "quizes", storedName)))
                {
                    File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "quizes", storedName), fileData);
                }
                GameObject quiz = new GameObject(fileName);
                quiz.transform.SetParent(paretnObject.transform);
                UploadedFile uf5 = quiz.AddComponent<UploadedFile>();
                uf5.modelData = fileData;
                uf5.fileName = fileName;
                break;
            case "tag":
                break;
            case "json":
                break;
            case "env":
                break;
            default:
                Debug.Log(fileName + " no cases to this file");

                PopupManager.instance.ShowPopup(Macro.T("UNSUPPORTED_FILE"), Macro.T("UNSUPPORTED_FILE_TEXT"));
                break;
        }
    }

    /// <summary>
    /// Handle of the pending rebuild, kept so a newer request can cancel it.
    /// </summary>
    IEnumerator lateRebuild;
    /// <summary>
    /// Debounces rebuilds: each call stops the previous pending LateRebuild before starting a new
    /// one. Three drops within 0.11 s leave only the last coroutine running.
    /// </summary>
    public void StartLateRebuild()
    {
        if (lateRebuild != null)
            StopCoroutine(lateRebuild);
        lateRebuild = LateRebuild();
        StartCoroutine(lateRebuild);
    }
    /// <summary>
    /// Runs only when no batch is loading. After a short delay it rebuilds the hierarchy inspector,
    /// toggles the prefab browser off for one frame and back on, then sends each browser button a
    /// pointer enter and exit. This costs about three frames per button (20 buttons take about 60
    /// frames) before the loading window is hidden and the scrollbar is set to 1.
    /// </summary>
    public IEnumerator LateRebuild()
    {

        if (isLoading)
            yield break;
        yield return new WaitForSeconds(0.11f);
        pb_Hierarchy.instance.RebuildInspector();
        prefabBrowser.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();
        prefabBrowser.gameObject.SetActive(true);
        // FindObjectsOfType returns only active objects, which is why the browser is switched back
        // on before this search.
        pb_PrefabBrowserItemButton[] buttons = FindObjectsOfType<pb_PrefabBrowserItemButton>();
        foreach (var button in buttons)
        {
            yield return new WaitForEndOfFrame();
            button.OnPointerEnter(null);
            yield return new WaitForEndOfFrame();
            button.OnPointerExit(null);
            yield return new WaitForEndOfFrame();
        }
        LoadingManager.instance.HideWindow();
        prefabBrowser.scrollbar.value = 1;
    }

    /// <summary>
    /// Fetches a texture by URL into the RawImage. The object is registered with the browser under
    /// no panel even when the request fails, and is then left without a texture.
    /// </summary>
    private IEnumerator DownloadImage(string MediaUrl, RawImage ri, GameObject go)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            ri.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
        }
        prefabBrowser.AddGameObject(go, pb_PrefabBrowser.LoadPanel.None, "");
    }
    /// <summary>
    /// Waits for the end of the frame so the TextMeshPro mesh has been built and its bounds are
    /// valid. The background is sized to those world bounds divided by the 0.02 scale, plus a 5%
    /// margin: bounds of 2×1 give a 105×52.5 rect. Only after that is the help object registered
    /// and hidden under paretnObject.
    /// </summary>
    IEnumerator ResizeHelpBG(MeshRenderer mr, GameObject go, string filepath)
    {
        yield return new WaitForEndOfFrame();
        RectTransform rt = go.GetComponent<RectTransform>();
        Debug.Log(rt.sizeDelta);
        Debug.Log(mr.bounds);
        rt.sizeDelta = new Vector2(mr.bounds.size.x / 0.02f, mr.bounds.size.y / 0.02f) * 1.05f;
        prefabBrowser.AddGameObject(mr.gameObject, pb_PrefabBrowser.LoadPanel.Helps, filepath);
        mr.gameObject.transform.SetParent(paretnObject.transform, true);
    }
    /// <summary>
    /// Applies vertex edits to a clone of an already imported model. The template is the
    /// paretnObject child named like the mod file without ".mod": "chair.mod" clones "chair". If no
    /// such child exists, Find returns null and Instantiate throws.
    /// </summary>
    void ModLoader(string fileName, string modData)
    {
        Transform model = Instantiate<Transform>(paretnObject.transform.Find(fileName.Replace(".mod", "")), paretnObject.transform);
        MeshFilter mf = model.GetComponentInChildren<MeshFilter>(true);
        // Reading .mesh gives the clone's MeshFilter its own mesh instance, so the template's
        // shared mesh stays unchanged.
        Mesh m = mf.mesh;
        Vector3[] verts = m.vertices;
        // Each line reads "index;x;y;z", parsed with the current culture. "12;0.5;1;0" moves
        // vertex 12 to (0.5, 1, 0). Lines that don't parse or whose index is out of range are
        // skipped without notice.
        List<string> lines = modData.Split('\n').ToList();
        foreach (var line in lines)
        {
            try
            {
                string[] subvars = line.Split(';');
                int vertindex = Convert.ToInt32(subvars[0]);
                float x = Convert.ToSingle(subvars[1]);
                float y = Convert.ToSingle(subvars[2]);
                float z = Convert.ToSingle(subvars[3]);
                verts[vertindex] = new Vector3(x, y, z);
            }
            catch (Exception)
            {
            }
        }
        m.vertices = verts;

        // Normals are recomputed from the edited positions so lighting follows the new shape.
        m.RecalculateNormals();

        // The old collider is destroyed immediately rather than at frame end, so only the new
        // convex collider built from the edited mesh is left.
        DestroyImmediate(mf.gameObject.GetComponent<MeshCollider>());
        mf.gameObject.AddComponent<MeshCollider>().convex = true;
        // The clone inherits TagCloud and UploadedFile from the template's root; without them
        // these lookups return null and the next lines throw.
        TagCloud tagsp = model.GetComponent<TagCloud>();
        tagsp.filePath = fileName;
        tagsp.TryLoad();
        UploadedFile uf = model.GetComponent<UploadedFile>();
        uf.fileName = fileName;
        // UploadedFile now holds the mod text rather than model bytes.
        uf.modelData = Encoding.UTF8.GetBytes(modData);
        prefabBrowser.AddGameObject(model.gameObject, pb_PrefabBrowser.LoadPanel.Models, fileName);
        StartLateRebuild();
        // Besides the debounced LateRebuild, the browser panel is refreshed directly so the new
        // model shows up.
        StartCoroutine(pb_PrefabBrowser.instance.RefreshPanel());
    }

    /// <summary>
    /// Inspector buttons for manual imports from fixed local paths. POINT(1, 1) and POINT(0, 0)
    /// both count as interactive drops because x is not -1.
    /// </summary>
    [Button]
    private void TestLoadImage()
    {
        OnFiles(new List<string>() { @"C:\Users\devuser\Downloads\979838.png" }, new B83.Win32.POINT(1, 1));
    }
    [Button]
    private void TestLoadSound()
    {
        OnFiles(new List<string>() { @"C:\Users\devuser\Desktop\Zipper Case_VS 04.mp3" }, new B83.Win32.POINT(1, 1));
    }
    [Button]
    private void TestLoadVideo()
    {
        OnFiles(new List<string>() { @"E:\smol.mp4" }, new B83.Win32.POINT(1, 1));
    }
    [Button]
    private void TestLoadVideo2()
    {
        OnFiles(new List<string>() { @"C:\Users\devuser\Downloads\file_example_MP4.mp4" }, new B83.Win32.POINT(1, 1));
    }
    [Button]
    private void TestLoadModel()
    {
        OnFiles(new List<string>() { @"E:\3D\TEA.FBX" }, new B83.Win32.POINT(0, 0));
    }
    [Button]
    private void TestLoadModel2()
    {
        // Calls the TriLib loader directly, skipping OnFiles and its StreamingAssets copy.
        trlib.LoadFromMemory(File.ReadAllBytes(@"E:\GIT\UNITY\vrtanoda\teszt.1.fbx"), "teszt.1.fbx", paretnObject, false);
    }
    [Button]
    private void LoadThis()
    {
        // Imports whatever path DebugLoadThis holds as an interactive drop.
        OnFiles(new List<string>() { DebugLoadThis }, new B83.Win32.POINT(0, 0));
    }
    [Button]
    private void TestLoadGTags()
    {
        OnFiles(new List<string>() { @"E:\aaaaaa\globalTags.gtag" }, new B83.Win32.POINT(0, 0));
    }
}
