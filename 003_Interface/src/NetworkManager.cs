/*
 * A Unity singleton that talks to a web service under the base address in url. It logs users in,
 * creates, saves, lists, fetches and deletes courses, uploads, lists and downloads course files,
 * and registers and reads users. Each request method is a coroutine: it builds a UnityWebRequest,
 * adds the bearer token from currentToken, yields until the request ends, then calls a success or
 * failure callback. Course data is stored GZip-compressed and Base64-encoded, and every method
 * that hands out a single course runs it through Decompress first. selectedLevel is shared state:
 * create, save and the cache lookups set it, and file listing, deletion and upload-to-current read
 * its id, so one of those must run first.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Reflection;
using Newtonsoft.Json;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System.Text;

public class NetworkManager : GILES.pb_MonoBehaviourSingleton<NetworkManager>
{
    /// <summary>
    /// Record of one stored file as the service describes it. Two values are equal when their
    /// fileName matches, whatever their id or URLs hold.
    /// </summary>
    [System.Serializable]
    public struct WSFile
    {
        public int id;
        public string fileName;
        public string fileSavedName;
        public string fileSavedURL;
        public string created;
        public string modified;
        public override bool Equals(object obj)
        {
            if (!(obj is WSFile))
                return false;
            WSFile f = (WSFile)obj;
            return this.fileName == f.fileName;
        }
    }

    /// <summary>
    /// Holds the bare token without the "Bearer " prefix, which each authorized request adds
    /// itself. An empty string means no token: GetFile then sends no header, and GetUserById tries
    /// to reload it from the cookie.
    /// </summary>
    [SerializeField] string currentToken = "";
    
    /// <summary>
    /// Endpoint paths such as "users/login" are appended to this with no separator, so it must end
    /// where a path can follow directly.
    /// </summary>
    public string url;
    /// <summary>
    /// Awake copies this into url when the demo conditions match, replacing the configured address
    /// for the rest of the run.
    /// </summary>
    public string demoUrl;
    public bool forceDemo;

    #region serialized structs
    /// <summary>
    /// One course as the service returns it. data is the course content, which arrives compressed
    /// and is decompressed before it is handed out; files lists the course's stored files.
    /// </summary>
    [System.Serializable]
    public struct WSCourse
    {
        public int id;
        public string name;
        public string description;
        public string data;
        public float dataSize;
        public int finishedStudentNumber;
        public int requiredStudentNumber;
        public string created;
        public string modified;
        public WSFile[] files;
        public int type;
    }
    /// <summary>
    /// The course most recent work refers to. Its id drives file listing, file deletion and
    /// UploadFileToCurrent.
    /// </summary>
    public WSCourse selectedLevel;

    /// <summary>
    /// Wrapper with a single array field, because JsonUtility can only parse a JSON object at the
    /// top level, not a bare array.
    /// </summary>
    [System.Serializable]
    public struct WSFiles
    {
        public WSFile[] files;
    }

    [System.Serializable]
    public struct WSCourses
    {
        public WSCourse[] courses;
        
    }

    /// <summary>
    /// Filled by GetMyCurses and searched by the two cache lookups. The data fields stay compressed
    /// here; each lookup decompresses only its own copy.
    /// </summary>
    [SerializeField] WSCourses cachedCourses;

    /// <summary>
    /// Envelope for responses that wrap the course in a "course" field, as create and save do.
    /// </summary>
    [System.Serializable]
    public struct WSReturnCourse
    {
        public WSCourse course;
    }

    #endregion

    bool working = false;
    bool downloadFailed = false;
    byte failCounter = 0;

    /// <summary>
    /// Paths of local files collected by BuildFileTree, written with backslashes. It is appended to
    /// and never cleared, so repeated listings add the same paths again; HasFile returns the first
    /// match, so the duplicates do not change its answer.
    /// </summary>
    readonly List<string> fileTree = new List<string>();

    /// <summary>
    /// When true, create and save return selectedLevel without sending anything, and uploads write
    /// to a local folder instead.
    /// </summary>
    bool dontUploadDEV = false;

    /// <summary>
    /// Keeps the manager alive across scene loads, then switches to the demo address when the page
    /// URL or the running assembly's location contains "demo" (case-insensitive) or forceDemo is
    /// set.
    /// </summary>
    protected override void Awake()
    {
        DontDestroyOnLoad(gameObject);
        base.Awake();
        DontDestroyOnLoad(this);

        Debug.Log(Application.absoluteURL);
        Debug.Log(Assembly.GetExecutingAssembly().Location);
        if(Application.absoluteURL.ToLower().Contains("demo") || forceDemo || Assembly.GetExecutingAssembly().Location.ToLower().Contains("demo"))
        {
            url = demoUrl;
            Debug.Log("Using Demo URL");
        }
    }

    /// <summary>
    /// Strips the prefix in either its URL-encoded or its plain form. For example, "Bearer%20abc"
    /// and "Bearer abc" both leave "abc".
    /// </summary>
    public void SaveToken(string token)
    {
        currentToken = token.Replace("Bearer%20", "").Replace("Bearer ", "");
    }

    /// <summary>
    /// Posts email and password as form fields. On success it stores the returned access token,
    /// mirrors it into the cookie, and passes the parsed login to success; on a network or HTTP
    /// error it passes the error text to fail.
    /// </summary>
    public IEnumerator Login(string user, string pw, Action<UserManager.WSLogin> success, Action<string> fail)
    {
        WWWForm form = new WWWForm();
        form.AddField("email", user);
        form.AddField("password", pw);
        using (UnityWebRequest www = UnityWebRequest.Post(url + "users/login", form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                fail(www.error);
            }
            else
            {
                UserManager.WSLogin json = JsonUtility.FromJson<UserManager.WSLogin>(www.downloadHandler.text);
                
                currentToken = json.accessToken;

                // The cookie is rewritten whenever it does not hold this login's token, so an older
                // cookie never outlives a newer login (GetUserById reloads the token from it).
                if (HttpCookie.GetCookie("token") != "Bearer%20" + currentToken)
                {
                    HttpCookie.SetCookie("token", "Bearer%20" + currentToken);
                    HttpCookie.SetCookie("userId", json.user.id.ToString());
                }
                    

                success(json);
            }
        }
    }

    
    /// <summary>
    /// Same flow as Login, but the only credential is the scanned code, sent in the qrcode field.
    /// </summary>
    public IEnumerator LoginWithQR(string qr, Action<UserManager.WSLogin> success, Action<string> fail)
    {
        WWWForm form = new WWWForm();
        form.AddField("qrcode", qr);
        using (UnityWebRequest www = UnityWebRequest.Post(url + "users/login-with-qr", form))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                fail(www.error);
            }
            else
            {
                UserManager.WSLogin json = JsonUtility.FromJson<UserManager.WSLogin>(www.downloadHandler.text);

                
                  
                currentToken = json.accessToken;

                if (HttpCookie.GetCookie("token") != "Bearer%20" + currentToken)
                {
                    HttpCookie.SetCookie("token", "Bearer%20" + currentToken);
                    HttpCookie.SetCookie("userId", json.user.id.ToString());
                }

                success(json);
            }
        }
    }

    /// <summary>
    /// Creates a course with the given name and makes the returned course the selected one, with
    /// its data already decompressed.
    /// </summary>
    public IEnumerator CreateCurse(string name, Action<WSCourse> success, Action<string> fail)
    {
        if(dontUploadDEV)
        {
            success(selectedLevel);
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("name", name);
        
        using (UnityWebRequest www = UnityWebRequest.Post(url + "course/create-course", form))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                fail(www.error);
            }
            else
            {
                selectedLevel = JsonUtility.FromJson<WSReturnCourse>(www.downloadHandler.text).course;
                selectedLevel.data = Decompress(selectedLevel.data);
                success(selectedLevel);
            }
        }
    }

    /// <summary>
    /// Turns text into UTF-8 bytes, GZip-compresses them at the fastest level and returns the
    /// result as Base64, the form the service stores.
    /// </summary>
    public string Compress(string uncompressedString)
    {
        byte[] compressedBytes;

        using (var uncompressedStream = new MemoryStream(Encoding.UTF8.GetBytes(uncompressedString)))
        {
            using (var compressedStream = new MemoryStream())
            {
                using (var compressorStream = new GZipStream(compressedStream, CompressionLevel.Fastest))
                {
                    uncompressedStream.CopyTo(compressorStream);
                }

                // ToArray runs only after the inner using has closed the GZipStream, because
                // closing it writes the final compressed block; reading earlier would yield
                // truncated data.
                compressedBytes = compressedStream.ToArray();
            }
        }

        return Convert.ToBase64String(compressedBytes);
    }

    /// <summary>
    /// Reverses Compress: Base64 to bytes, GZip decompression, then UTF-8 text.
    /// </summary>
    public string Decompress(string compressedString)
    {
        try
        {
            byte[] decompressedBytes;

            var compressedStream = new MemoryStream(Convert.FromBase64String(compressedString));

            using (var decompressorStream = new GZipStream(compressedStream, CompressionMode.Decompress))
            {
                using (var decompressedStream = new MemoryStream())
                {
                    decompressorStream.CopyTo(decompressedStream);

                    decompressedBytes = decompressedStream.ToArray();
                }
            }

            return Encoding.UTF8.GetString(decompressedBytes);
        }
        catch (Exception)
        {
        }

        // Reached when any step throws, for example when the input is not Base64 or not GZip. The
        // input is then returned unchanged, so course data that was never compressed passes
        // through as plain text.
        return compressedString;
    }

    /// <summary>
    /// Compresses data and posts it as the new content of course id, then makes the returned course
    /// the selected one. On an error the failure is only logged; success is not called and there is
    /// no failure callback.
    /// </summary>
    public IEnumerator SaveCourse(int id, string data, Action<WSCourse> success)
    {
        if(dontUploadDEV)
        {
            success(selectedLevel);
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("courseId", id);

        form.AddField("data", Compress(data));
        using (UnityWebRequest www = UnityWebRequest.Post(url + "course/save-course", form))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                selectedLevel = JsonUtility.FromJson<WSReturnCourse>(www.downloadHandler.text).course;
                selectedLevel.data = Decompress(selectedLevel.data);
                success(selectedLevel);
            }
        }
    }
    
    /// <summary>
    /// Like SaveCourse, but data is sent exactly as given, with no compression. BackupDemos writes
    /// course data as received, without Decompress, so such a file can be sent back through here
    /// without being compressed twice.
    /// </summary>
    public IEnumerator SaveCourse2(int id, string data, Action<WSCourse> success)
    {
        if (dontUploadDEV)
        {
            success(selectedLevel);
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("courseId", id);
        form.AddField("data", data);
        using (UnityWebRequest www = UnityWebRequest.Post(url + "course/save-course", form))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                selectedLevel = JsonUtility.FromJson<WSReturnCourse>(www.downloadHandler.text).course;
                selectedLevel.data = Decompress(selectedLevel.data);
                success(selectedLevel);
            }
        }
    }

    /// <summary>
    /// Adds the listed users to a course, sending the ids as JSON-style list text in one form
    /// field. success runs only when the request succeeds.
    /// </summary>
    public IEnumerator AddUsersToCourse(int[] userIds, int courseId, Action success)
    {
        WWWForm form = new WWWForm();
        form.AddField("courseId", courseId);
        // Builds a bracketed JSON list. For example, {1, 2} becomes "[1,2]" and an empty array
        // becomes "[]".
        string idSTR = userIds.Aggregate("[", (current, userId) => current + (userId + ","));
        idSTR = idSTR.TrimEnd(',') + "]";
        form.AddField("userIds", idSTR);
        using (UnityWebRequest www = UnityWebRequest.Post(url + "course/add-users-to-course", form))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                success();
            }
        }
    }

    /// <summary>
    /// Fetches every course of the signed-in user, replaces the cache with the result, and passes
    /// it on. Course data in the result is still compressed.
    /// </summary>
    public IEnumerator GetMyCurses(Action<WSCourses> success)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url + "course/all-by-user"))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                cachedCourses = JsonUtility.FromJson<WSCourses>(www.downloadHandler.text);
                success(cachedCourses);
            }
        }
    }

    /// <summary>
    /// Finds the first cached course whose name matches exactly, case included. Because WSCourse is
    /// a struct, selectedLevel receives a copy, so decompressing it leaves the cached entry
    /// compressed. Returns "" when no course matches.
    /// </summary>
    public string GetDataFromCourseNameInCache(string name)
    {
        foreach (var course in cachedCourses.courses)
        {
            if(name == course.name)
            {
                selectedLevel = course;
                selectedLevel.data = Decompress(selectedLevel.data);
                return selectedLevel.data;
            }
        }
        return "";
    }

    /// <summary>
    /// Same lookup as by name, but by id. The id text is converted on each comparison, so a
    /// non-numeric id throws FormatException as soon as a cached course is compared.
    /// </summary>
    public string GetDataFromIdInCache(string id)
    {
        foreach (var course in cachedCourses.courses)
        {
            if (Convert.ToInt32(id) == course.id)
            {
                selectedLevel = course;
                selectedLevel.data = Decompress(selectedLevel.data);
                return selectedLevel.data;
            }
        }
        return "";
    }

    /// <summary>
    /// The body of this endpoint is parsed as a bare course, not as the "course" envelope used by
    /// create and save.
    /// </summary>
    public IEnumerator GetCurseByID(int id, Action<WSCourse> success)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url + "course/all-by-user/"+id))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                WSCourse course = JsonUtility.FromJson<WSCourse>(www.downloadHandler.text);
                course.data = Decompress(course.data);
                success(course);
            }
        }
    }

    /// <summary>
    /// Sends a DELETE for the course id; success runs only when the request succeeds.
    /// </summary>
    public IEnumerator DeleteCurseByID(int id, Action success)
    {
        using (UnityWebRequest www = UnityWebRequest.Delete(url + "course/delete-course-by-id/" + id))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                success();
            }
        }
    }

    /// <summary>
    /// Deletes one file of the selected course. UnityWebRequest.Delete carries no body, so the form
    /// is encoded by hand, attached through a raw upload handler, and sent with the form's own
    /// headers so the server can read the fields.
    /// </summary>
    public IEnumerator DeleteFileByName(string fileName, Action success)
    {
        WWWForm form = new WWWForm();
        form.AddField("courseId", selectedLevel.id);
        form.AddField("fileName", fileName);

        byte[] data = form.data;
        // An empty body is passed on as null rather than as a zero-length array.
        if (data.Length == 0)
            data = null;

        using (UnityWebRequest www = UnityWebRequest.Delete(url + "files/delete-file"))
        {
            www.uploadHandler = new UploadHandlerRaw(data);
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);

            foreach (var header in form.headers)
                www.SetRequestHeader(header.Key, header.Value);

            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                success();
            }
        }
    }




    /// <summary>
    /// Lists the selected course's files, then hands each file's bytes to the scene's
    /// FileDragAndDrop, finally awaiting its LateRebuild before success. A file whose name is found
    /// under StreamingAssets is read from disk; any other is downloaded, one at a time.
    /// </summary>
    public IEnumerator LoadAllFilesForThisCourse(Action success, Action<string> failed)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url + "files/get-file-list-by-course-id/"+selectedLevel.id))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                failed(www.error);
            }
            else
            {
                FileDragAndDrop fileLoader = FindObjectOfType<FileDragAndDrop>();

                WSFiles files = JsonUtility.FromJson<WSFiles>(www.downloadHandler.text);

                // Rebuilt on each listing so that files added to StreamingAssets since the last
                // call are seen.
                BuildFileTree(new string[] { Application.streamingAssetsPath });

                foreach (var file in files.files)
                {
                    if(HasFile(file.fileName, out string path))
                    {
                        Debug.Log("Has File '" + file.fileName + "' on disk, loading it from there.");


                        // The WSFile made here has only fileSavedURL set, to the disk path, and a
                        // null fileName, which is how WSFileToUrl recognizes a local file and
                        // returns the path as is.
                        fileLoader.OnFileData(File.ReadAllBytes(path), file.fileName, file.modified, new WSFile() { fileSavedURL = path });
                        continue;
                    }
                    // When a download fails, GetFile only logs and skips the callback, so that
                    // file is left out and the loop moves to the next.
                    yield return GetFile(file.fileSavedName, (bytes) =>
                    {
                        fileLoader.OnFileData(bytes, file.fileName, file.modified, file);
                    });
                }

                yield return fileLoader.LateRebuild();
                success();
            }
        }
    }

    /// <summary>
    /// Maps a file to where it can be loaded from. No saved URL gives "". A null fileName marks a
    /// local file, whose path is returned unchanged. Otherwise the first character is dropped
    /// before appending to url; for example, "/files/a.png" becomes url + "files/a.png", so a
    /// leading separator is not doubled.
    /// </summary>
    public string WSFileToUrl(WSFile file)
    {
        if (file.fileSavedURL == null)
            return "";
        if (file.fileName == null)
            return file.fileSavedURL;
        return url + file.fileSavedURL.Remove(0,1);
    }


    /// <summary>
    /// Walks each given path recursively: for a directory it collects its files first and then
    /// descends into its subdirectories; anything else is added as a file with '/' turned into
    /// '\\'.
    /// </summary>
    void BuildFileTree(string[] aFiles) 
    {
        foreach (string file in aFiles) {

            if (Directory.Exists(file)) {

                string[] filesSubDirs = Directory.GetFiles(file);

                string[] subDirs = Directory.GetDirectories(file);
                BuildFileTree(filesSubDirs);
                BuildFileTree(subDirs);

            } else {
                fileTree.Add(file.Replace('/', '\\'));
            }
        }
    }

    /// <summary>
    /// Matches the part after the last backslash against fileName, ignoring case. For example,
    /// "...\\Sub\\Pic.PNG" matches "pic.png". The stored path is converted back to the platform
    /// separator before it is returned.
    /// </summary>
    bool HasFile(string fileName, out string path)
    {
        path = "";
        foreach (var file in fileTree)
        {
            if (fileName.ToLower() == file.Substring(file.LastIndexOf('\\')+1).ToLower())
            {
                path = file.Replace('\\', Path.DirectorySeparatorChar);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fetches the same file list as LoadAllFilesForThisCourse but hands the parsed list to the
    /// caller without loading any file.
    /// </summary>
    public IEnumerator GetAllFilesForThisCourse(Action<WSFiles> success, Action<string> failed)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url + "files/get-file-list-by-course-id/" + selectedLevel.id))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                failed(www.error);
            }
            else
            {
                success(JsonUtility.FromJson<WSFiles>(www.downloadHandler.text));
            }
        }
    }

    public IEnumerator GetUserById(int id, Action<UserManager.WSUser> success, Action<string> failed)
    {
        // Reloads the token from the cookie when none is held or it differs from the one in memory.
        // When there is no cookie or reading it throws, the exception is swallowed and the current
        // token is kept.
        try
        {
            string cookie = HttpCookie.GetCookie("token");
            // The cookie holds "Bearer%20" followed by the token, so a substring test is enough to
            // see whether it carries the token already in memory. An empty token always triggers a
            // reload.
            if (currentToken == "" || !cookie.Contains(currentToken))
            {
                Debug.Log("MiARák: tokens does not match");
                SaveToken(cookie);
            }
        }
        catch (Exception) { }

        using (UnityWebRequest www = UnityWebRequest.Get(url + "users/user-by-id?userId=" + id))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                failed(www.error);
            }
            else
            {
                success(JsonUtility.FromJson<UserManager.WSUser>(www.downloadHandler.text));
            }
        }
    }

    /// <summary>
    /// Downloads a stored file by its saved name. The Authorization header is added only when a
    /// token is held, so the request can also be made before login. On an error success is never
    /// called.
    /// </summary>
    public IEnumerator GetFile(string name, Action<byte[]> success)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url + "files/get-by-filename?filename=" + name))
        {
            if(currentToken != "")
                www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
               success(www.downloadHandler.data);
            }
        }
    }

    /// <summary>
    /// Registers a user in the given group and passes the created user on. Errors are only logged.
    /// </summary>
    public IEnumerator AddUser(string email, string name, int groupId, Action<UserManager.WSUser> success)
    {
        WWWForm form = new WWWForm();
        form.AddField("email", email);
        form.AddField("name", name);
        form.AddField("groupId", groupId);
        using (UnityWebRequest www = UnityWebRequest.Post(url + "users/registration-from-cms", form))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                success(JsonUtility.FromJson<UserManager.WSUser>(www.downloadHandler.text));
            }
        }
    }

    public IEnumerator GetAllUserWOAdmin(Action<UserManager.WSUsers> success)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url + "users/get-all-without-admin"))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Success! :D");
                Debug.Log(www.downloadHandler.text);
                // The endpoint returns a bare JSON array, which JsonUtility cannot parse at the
                // top level, so the text is wrapped into an object with a users field before
                // parsing.
                success(JsonUtility.FromJson<UserManager.WSUsers>("{\"users\":" + www.downloadHandler.text + "}"));
            }
        }
    }

    /// <summary>
    /// Uploads to whichever course is selected; the nested enumerator runs inside this coroutine,
    /// so the caller's yield waits for the whole upload.
    /// </summary>
    public IEnumerator UploadFileToCurrent(byte[] file, string filename, Action onSuccess, Action onFailed)
    {
        yield return UploadFileToCourse(selectedLevel.id, file, filename, onSuccess, onFailed);
    }

    public IEnumerator UploadFileToCourse(int courseId, byte[] file, string filename, Action onSuccess, Action onFailed)
    {
        if (dontUploadDEV)
        {
            // Keeps only the part of the name after the last backslash, so a full Windows path
            // becomes a bare file name in the local folder.
            File.WriteAllBytes(@"E:\aaaaaa\" + filename.Substring(filename.LastIndexOf('\\')+1), file);
            onSuccess();
            yield break;
        }
        
        WWWForm form = new WWWForm();

        form.AddField("courseId", courseId);
        // The course id goes both into the form and into the path of the upload endpoint.
        form.AddBinaryData("file", file, filename);

        using (UnityWebRequest www = UnityWebRequest.Post(url + "files/upload-file/" + courseId, form))
        {
            www.SetRequestHeader("Authorization", "Bearer " + currentToken);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                onFailed();
            }
            else
            {
                onSuccess();
            }
        }
    }

    /// <returns>Returns the LIST of the course names and the [out]PARAMETER will contain the course ID's ACCORDING TO THE RESULT LIST.</returns>
    public List<string> CourseArrayToNameList(WSCourses courses, out List<int> ids)
    {
        // The two lists are parallel: index i in each refers to the same course, and duplicate
        // names are kept.
        List<string> list = new List<string>();
        ids = new List<int>();
        foreach (var c in courses.courses)
        {
            list.Add(c.name);
            ids.Add(c.id);
        }
        return list;
    }

    #region TESZTEK

    /// <summary>
    /// Editor button that runs Login with fixed credentials and logs the group name of the returned
    /// user.
    /// </summary>
    [Button()]
    public void LoginTeszt()
    {
        StartCoroutine(Login("admin@sample.example", "<password>", (UserManager.WSLogin s) =>
        {
            Debug.Log(s.user.group.name);
        }, Debug.LogError));
    }

    /// <summary>
    /// Editor button that fetches the user's courses and logs the result.
    /// </summary>
    [Button()]
    public void GetMyCursesTeszt()
    {
        StartCoroutine(GetMyCurses((WSCourses courses) =>
        {
            Debug.Log(courses);
        }
        ));
    }

    /// <summary>
    /// Editor button that uploads a fixed local image to course 23 and logs the outcome.
    /// </summary>
    [Button()]
    public void UploadTeszt()
    {
        StartCoroutine(UploadFileToCourse(23, File.ReadAllBytes(@"C:\Users\DevUser\Desktop\dev.png"), "teszt.png", () =>
        {
            Debug.Log("success!");
        }, () =>
        {
            Debug.Log("fail :(");
        }));
    }


    [Button()]
    private void DownloadDemos()
    {
        StartCoroutine(BackupDemos());
    }

    /// <summary>
    /// Waits for the course list, then, for each course whose name contains "tolltarto"
    /// (case-insensitive), writes its data as received to a .json file and downloads each of its
    /// files into a folder named after the course. The downloads run one after another.
    /// </summary>
    private IEnumerator BackupDemos()
    {
        WSCourses courses = new WSCourses();

        yield return GetMyCurses((c) => { courses = c; });

        foreach (var course in courses.courses)
        {
            if(course.name.ToLower().Contains("tolltarto"))
            {
                File.WriteAllText(Path.Combine(@"E:\backup", course.name) + ".json", course.data);

                if(course.files != null)
                {
                    Directory.CreateDirectory(Path.Combine(@"E:\backup", course.name));
                    foreach (var file in course.files)
                    {
                        yield return GetFile(file.fileSavedName, (bytes) =>
                        {
                            File.WriteAllBytes(Path.Combine(@"E:\backup", course.name, file.fileName), bytes);
                        });
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Editor button that uploads a fixed local quiz file to course 23 and logs the outcome.
    /// </summary>
    [Button()]
    public void UploadTeszt2()
    {
        StartCoroutine(UploadFileToCourse(23, File.ReadAllBytes(@"E:\quiz1.qiz"), "quiz1.qiz", () =>
        {
            Debug.Log("success!");
        }, () =>
        {
            Debug.Log("fail :(");
        }));
    }
    
    /// <summary>
    /// Fetches the courses but ignores them; it parses a literal one-course JSON instead and logs
    /// the first name, which checks CourseArrayToNameList against known input.
    /// </summary>
    [Button()]
    public void GetMyCursesTesztLocal()
    {
        StartCoroutine(GetMyCurses((WSCourses courses) =>
        {
            List<int> ids;
            Debug.Log(CourseArrayToNameList(JsonUtility.FromJson<WSCourses>("{\"courses\":[{\"id\":1,\"name\":\"postmanTeszt\",\"data\":\"wololo\"}]}"), out ids)[0]);
        }
        ));
    }

    [Button()]
    public void UploadTolltarto()
    {
        // Changes url for the rest of the run, so every later request also goes to the demo
        // address.
        url = demoUrl;
        StartCoroutine(SaveCourse2(20, File.ReadAllText(@"E:\backup\tolltarto.json"), (WSCourse course) =>
        {
            Debug.Log("OK!");
        }
        ));
    }

    [Button()]
    public void UploadOldTolltarto()
    {
        // Same as UploadTolltarto, but sends a different backup file to course 20.
        url = demoUrl;
        StartCoroutine(SaveCourse2(20, File.ReadAllText(@"E:\backup\old.txt"), (WSCourse course) =>
        {
            Debug.Log("OK!");
        }
        ));
    }
    #endregion

}
