// Stand-in for TriLib 1 (namespace TriLib): a model importer; STL files are read for real into a mesh, other formats give an empty object.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TriLib
{
    public enum MaterialTransparencyMode { Cutout = 1 }

    public static class AssetAdvancedPropertyClassNames
    {
        public const string FBXImportPreservePivots = "FBXImportPreservePivots";
    }

    public class AssetAdvancedConfig
    {
        public string Key;
        public bool BoolValue;

        public static AssetAdvancedConfig CreateConfig(string key, bool value)
        {
            return new AssetAdvancedConfig { Key = key, BoolValue = value };
        }
    }

    public class AssetLoaderOptions
    {
        public MaterialTransparencyMode MaterialTransparencyMode;
        public List<AssetAdvancedConfig> AdvancedConfigs = new List<AssetAdvancedConfig>();

        public static AssetLoaderOptions CreateInstance()
        {
            return new AssetLoaderOptions();
        }
    }

    public class AssetLoader : IDisposable
    {
        public GameObject LoadFromMemory(byte[] fileBytes, string filename, AssetLoaderOptions options = null, GameObject wrapperGameObject = null,
            string basePath = null, Delegate dataCallback = null, Delegate existsCallback = null, Delegate loadTextureDataCallback = null, Delegate progressCallback = null)
        {
            string name = filename.Substring(filename.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            Mesh mesh = null;
            // Only STL is read. Every other format, the options and all callbacks are ignored, and
            // the result is an empty named object, where real TriLib imports the model.
            if (Path.GetExtension(name).Equals(".stl", StringComparison.OrdinalIgnoreCase))
            {
                mesh = ReadStl(fileBytes, name);
            }
            GameObject gameObject = new GameObject(Path.GetFileNameWithoutExtension(name));
            if (wrapperGameObject)
            {
                gameObject.transform.SetParent(wrapperGameObject.transform, false);
            }
            if (mesh)
            {
                gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
                gameObject.AddComponent<MeshRenderer>();
            }
            return gameObject;
        }

        static Mesh ReadStl(byte[] data, string name)
        {
            BasicLoader.Model model = STLLoader.StlParser.Read(data);
            if (model.Facets.Count == 0)
            {
                throw new InvalidDataException("No geometry found in " + name);
            }
            // STL is right-handed with Z up: Y and Z are swapped and each triangle's winding is turned.
            Vector3[] vertices = new Vector3[model.Vertices.Count];
            int[] triangles = new int[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                AForge.Math.Vector3 v = model.Vertices[i];
                vertices[i] = new Vector3(v.X, v.Z, v.Y);
                triangles[i] = model.Triangles[i - i % 3 + (3 - i % 3) % 3];
            }
            Mesh mesh = new Mesh();
            mesh.name = Path.GetFileNameWithoutExtension(name);
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            return mesh;
        }

        public void Dispose()
        {
        }
    }
}
