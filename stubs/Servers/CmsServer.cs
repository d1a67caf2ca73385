// Stand-in for the CMS web service that NetworkManager talks to: users, courses and files kept in a data folder, on 127.0.0.1.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StandIns
{
    public class CmsServer
    {
        public class User { public int id; public string email; public string name; public string passwordHash; public string qrcode; public int groupId; }
        public class Course { public int id; public string name; public string description = ""; public string data = ""; public float dataSize; public int finishedStudentNumber; public int requiredStudentNumber; public string created; public string modified; public int type; public int ownerId; public List<int> userIds = new List<int>(); }
        public class StoredFile { public int id; public int courseId; public string fileName; public string fileSavedName; public string fileSavedURL; public string created; public string modified; }
        public class Store { public List<User> users = new List<User>(); public List<Course> courses = new List<Course>(); public List<StoredFile> files = new List<StoredFile>(); public int nextId = 1; }

        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
        static readonly string[] Groups = { "", "Admin", "Maintainer", "User" };

        public string Url { get; private set; }
        readonly string dataFolder;
        readonly Dictionary<string, int> tokens = new Dictionary<string, int>();
        Store store;
        WebApplication app;

        CmsServer(string dataFolder)
        {
            this.dataFolder = dataFolder;
            Directory.CreateDirectory(Path.Combine(dataFolder, "uploads"));
            string state = Path.Combine(dataFolder, "state.json");
            store = File.Exists(state) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(state), Json) : new Store();
        }

        public static CmsServer Start(int port, string dataFolder)
        {
            var cms = new CmsServer(dataFolder);
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();
            cms.app = builder.Build();
            cms.Map();
            cms.app.StartAsync().Wait();
            cms.Url = cms.app.Urls.First() + "/";
            return cms;
        }

        public void Stop() => app.StopAsync().Wait();
        public Task WaitForShutdown() => app.WaitForShutdownAsync();

        public User AddUser(string email, string name, string password, int groupId)
        {
            lock (store)
            {
                if (store.users.FirstOrDefault(u => u.email == email) is User known)
                    return known;
                var user = new User { id = store.nextId++, email = email, name = name, passwordHash = Hash(password ?? ""), qrcode = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)), groupId = groupId };
                store.users.Add(user);
                Save();
                return user;
            }
        }

        static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        static string Now() => DateTime.UtcNow.ToString("o");
        void Save() => File.WriteAllText(Path.Combine(dataFolder, "state.json"), JsonSerializer.Serialize(store, Json));

        static object UserJson(User u) => new { u.id, u.email, u.name, u.qrcode, group = new { id = u.groupId, name = Groups[u.groupId] } };

        object CourseJson(Course c) => new
        {
            c.id, c.name, c.description, c.data, c.dataSize, c.finishedStudentNumber, c.requiredStudentNumber, c.created, c.modified, c.type,
            files = store.files.Where(f => f.courseId == c.id).Select(FileJson).ToArray()
        };

        static object FileJson(StoredFile f) => new { f.id, f.fileName, f.fileSavedName, f.fileSavedURL, f.created, f.modified };

        static IResult Ok(object o) => Results.Text(JsonSerializer.Serialize(o, Json), "application/json");

        User Caller(HttpRequest req)
        {
            string auth = req.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ")) return null;
            lock (store)
                return tokens.TryGetValue(auth.Substring(7), out int id) ? store.users.FirstOrDefault(u => u.id == id) : null;
        }

        IResult Login(User user)
        {
            if (user == null) return Results.Unauthorized();
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            lock (store) tokens[token] = user.id;
            return Ok(new { accessToken = token, user = UserJson(user) });
        }

        Course OwnCourse(User caller, int id) => store.courses.FirstOrDefault(c => c.id == id && (c.ownerId == caller.id || c.userIds.Contains(caller.id) || caller.groupId == 1));

        // Every route but login and file download needs a valid token; each handler runs under the store's lock.
        void Route(string method, string pattern, Func<HttpRequest, User, IFormCollection, IResult> handler, bool needsToken = true)
        {
            app.MapMethods(pattern, new[] { method }, async (HttpRequest req) =>
            {
                IFormCollection form = req.HasFormContentType ? await req.ReadFormAsync() : null;
                User caller = Caller(req);
                if (needsToken && caller == null) return Results.Unauthorized();
                lock (store)
                {
                    IResult result = handler(req, caller, form);
                    Save();
                    return result;
                }
            });
        }

        static int Int(object value) => int.TryParse(value?.ToString(), out int i) ? i : -1;

        void Map()
        {
            Route("POST", "/users/login", (req, _, form) => Login(store.users.FirstOrDefault(u => form != null && u.email == form["email"].ToString() && u.passwordHash == Hash(form["password"].ToString()))), false);
            Route("POST", "/users/login-with-qr", (req, _, form) => Login(store.users.FirstOrDefault(u => !string.IsNullOrEmpty(form?["qrcode"]) && u.qrcode == form["qrcode"].ToString())), false);
            Route("GET", "/users/user-by-id", (req, _, form) =>
            {
                var user = store.users.FirstOrDefault(u => u.id == Int(req.Query["userId"]));
                return user == null ? Results.NotFound() : Ok(UserJson(user));
            });
            Route("POST", "/users/registration-from-cms", (req, caller, form) =>
            {
                if (caller.groupId == 3) return Results.Forbid();
                string email = form?["email"];
                if (string.IsNullOrEmpty(email) || store.users.Any(u => u.email == email)) return Results.Conflict();
                int group = Int(form["groupId"]);
                if (group < 1 || group > 3) return Results.BadRequest();
                return Ok(UserJson(AddUser(email, form["name"], null, group)));
            });
            Route("GET", "/users/get-all-without-admin", (req, caller, form) => Ok(store.users.Where(u => u.groupId != 1).Select(UserJson).ToArray()));
            Route("POST", "/course/create-course", (req, caller, form) =>
            {
                if (string.IsNullOrEmpty(form?["name"])) return Results.BadRequest();
                var course = new Course { id = store.nextId++, name = form["name"], created = Now(), modified = Now(), ownerId = caller.id };
                store.courses.Add(course);
                return Ok(new { course = CourseJson(course) });
            });
            Route("POST", "/course/save-course", (req, caller, form) =>
            {
                var course = OwnCourse(caller, Int(form?["courseId"]));
                if (course == null) return Results.NotFound();
                course.data = form["data"];
                course.dataSize = course.data.Length;
                course.modified = Now();
                return Ok(new { course = CourseJson(course) });
            });
            Route("POST", "/course/add-users-to-course", (req, caller, form) =>
            {
                var course = OwnCourse(caller, Int(form?["courseId"]));
                if (course == null) return Results.NotFound();
                int[] ids;
                try { ids = JsonSerializer.Deserialize<int[]>(form["userIds"].ToString()); }
                catch (JsonException) { return Results.BadRequest(); }
                if (ids.Any(id => store.users.All(u => u.id != id))) return Results.NotFound();
                course.userIds = course.userIds.Union(ids).ToList();
                return Ok(new { course = CourseJson(course) });
            });
            Route("GET", "/course/all-by-user", (req, caller, form) => Ok(new { courses = store.courses.Where(c => OwnCourse(caller, c.id) != null).Select(CourseJson).ToArray() }));
            Route("GET", "/course/all-by-user/{id}", (req, caller, form) =>
            {
                var course = OwnCourse(caller, Int(req.RouteValues["id"]));
                return course == null ? Results.NotFound() : Ok(CourseJson(course));
            });
            Route("DELETE", "/course/delete-course-by-id/{id}", (req, caller, form) =>
            {
                var course = OwnCourse(caller, Int(req.RouteValues["id"]));
                if (course == null) return Results.NotFound();
                store.courses.Remove(course);
                foreach (var f in store.files.Where(f => f.courseId == course.id).ToList())
                    DeleteStored(f);
                return Results.Ok();
            });
            Route("GET", "/files/get-file-list-by-course-id/{id}", (req, caller, form) =>
            {
                var course = OwnCourse(caller, Int(req.RouteValues["id"]));
                return course == null ? Results.NotFound() : Ok(new { files = store.files.Where(f => f.courseId == course.id).Select(FileJson).ToArray() });
            });
            Route("GET", "/files/get-by-filename", (req, caller, form) => Download(store.files.FirstOrDefault(f => f.fileSavedName == req.Query["filename"].ToString())), false);
            Route("GET", "/uploads/{name}", (req, caller, form) => Download(store.files.FirstOrDefault(f => f.fileSavedName == (string)req.RouteValues["name"])), false);
            Route("POST", "/files/upload-file/{id}", (req, caller, form) =>
            {
                var course = OwnCourse(caller, Int(req.RouteValues["id"]));
                var upload = form?.Files["file"];
                if (course == null) return Results.NotFound();
                if (upload == null) return Results.BadRequest();
                string saved = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)) + Path.GetExtension(upload.FileName);
                using (var fs = File.Create(Path.Combine(dataFolder, "uploads", saved)))
                    upload.CopyTo(fs);
                var file = new StoredFile { id = store.nextId++, courseId = course.id, fileName = upload.FileName.Split('\\', '/').Last(), fileSavedName = saved, fileSavedURL = "/uploads/" + saved, created = Now(), modified = Now() };
                store.files.Add(file);
                return Ok(FileJson(file));
            });
            Route("DELETE", "/files/delete-file", (req, caller, form) =>
            {
                var course = OwnCourse(caller, Int(form?["courseId"]));
                var file = course == null ? null : store.files.FirstOrDefault(f => f.courseId == course.id && f.fileName == form["fileName"].ToString());
                if (file == null) return Results.NotFound();
                DeleteStored(file);
                return Results.Ok();
            });
        }

        IResult Download(StoredFile file)
        {
            string path = file == null ? null : Path.Combine(dataFolder, "uploads", file.fileSavedName);
            return path == null || !File.Exists(path) ? Results.NotFound() : Results.Bytes(File.ReadAllBytes(path), "application/octet-stream");
        }

        void DeleteStored(StoredFile file)
        {
            store.files.Remove(file);
            File.Delete(Path.Combine(dataFolder, "uploads", file.fileSavedName));
        }
    }
}
