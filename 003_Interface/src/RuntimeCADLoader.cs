/*
 * Turns a CAD file held in memory into Unity mesh objects under the scene root, using the STP, STL
 * and 3DXML parsers, with the file type taken from the filename's extension. A model with parts
 * becomes one child object per part under an "UploadedModel" wrapper. A model without parts
 * becomes a single mesh object, and an empty one produces a popup instead. Create builds an object
 * with a mesh filter, a renderer, useMaterial and a fresh mesh. UpdateMesh fills that mesh, and
 * SetupGameObject adds the stage and positioning components down the hierarchy. Start must run
 * before a load, since it caches the scene root used as parent.
 */
using System.Collections.Generic;
using CADLoader;
using BasicLoader;
using CADLoader.Implementation.Parser;
using UnityEngine;
using System.IO;
using GILES;
using System.Linq;
using GILES.Interface;

public class RuntimeCADLoader : MonoBehaviour
{
    public Material useMaterial;

    /// <summary>
    /// Rebuilt with a fresh parser list on every load.
    /// </summary>
    private CADLoader.CADLoader _loader;

    Transform parent;

    void Start()
    {
        parent = pb_Scene.instance.transform;
    }

    public void LoadUploadedModel(byte[] bytearray, string filename)
    {
        // Parse the new model
        _loader = new CADLoader.CADLoader(new List<IParser>
                                        {
                                            STPLoader.ParserFactory.Create(),
                                            STLLoader.ParserFactory.Create(),
                                            ThreeDXMLLoader.ParserFactory.Create()
                                        });

        // The stream wraps the uploaded bytes and is closed at the end of the method, after the
        // meshes are built.
        var loader = BasicLoader.LoaderFactory.CreateStreamLoader(new MemoryStream(bytearray));
        var type = BasicLoader.CADTypeUtils.FromFileExtension(filename);
        var model = _loader.Load(type, loader);

        int numberOfTriangles = 0;
        int numberOfVertices = 0;
        // The counts are read inside a catch-all, so a collection that cannot be read does not
        // stop the load; its count simply stays 0.
        try
        {
            Debug.Log($"model.Triangles.Count: {model.Triangles.Count}");
            numberOfTriangles = model.Triangles.Count;

            Debug.Log($"model.Vertices.Count: {model.Vertices.Count}");
            numberOfVertices = model.Vertices.Count;

            Debug.Log($"model.Parts.Count: {model.Parts.Count}");
            Debug.Log($"model.Facets.Count: {model.Facets.Count}");
        }
        catch (System.Exception) { }

        // Parts stay separate objects, each placed and rotated by the IPart overload of
        // UpdateMesh.
        if (model.Parts != null && model.Parts.Count > 0)
        {
            GameObject wrapper = new GameObject("UploadedModel");
            wrapper.transform.parent = parent;
            foreach (BasicLoader.Interface.IPart part in model.Parts)
            {
                var intermediate = Create("ModelPart");
                UpdateMesh(intermediate, part);
                intermediate.transform.parent = wrapper.transform;
            }

            SetupGameObject(wrapper);
        }
        else
        {
            // Example: a part-less model whose triangle list is empty, or could not be read,
            // leaves numberOfTriangles at 0 and only shows the popup.
            if (numberOfTriangles == 0 || numberOfVertices == 0)
            {
                PopupManager.instance.ShowPopup("Invalid model", "The model was empty, or not recognizable. Try to save models as ASCII.");
            }
            else
            {
                GameObject item = Create("UploadedModel");
                UpdateMesh(item, model);
                item.transform.parent = parent;

                SetupGameObject(item);
            }
        }

        loader.Close();
    }

    void SetupGameObject(GameObject go)
    {
        go.AddComponent<AutoStageItem>();
        go.AddComponent<Positioner>();
        go.AddComponent<JSONPositioner>();

        if (go.transform.childCount > 0)
        {
            // Children that have children of their own are recursed into before the direct child
            // itself is given components, so every level of the hierarchy is reached.
            for (int i = 0; i < go.transform.childCount; i ++)
            {
                if (go.transform.GetChild(i).childCount > 0)
                {
                    SetupGameObject(go.transform.GetChild(i).gameObject);
                }

                go.transform.GetChild(i).gameObject.AddComponent<AutoStageItem>();
                go.transform.GetChild(i).gameObject.AddComponent<Positioner>();
                go.transform.GetChild(i).gameObject.AddComponent<JSONPositioner>();
            }
        }
    }

    public GameObject Create(string name)
    {
        GameObject gameObject = new GameObject(name);
        if (!gameObject.transform.GetComponent<MeshFilter>() || !gameObject.transform.GetComponent<MeshRenderer>())
        {
            gameObject.transform.gameObject.AddComponent<MeshFilter>();
            gameObject.transform.gameObject.AddComponent<MeshRenderer>();
        }
        // Every object made here gets the inspector-assigned useMaterial and its own new mesh for
        // UpdateMesh to fill.
        gameObject.transform.GetComponent<MeshRenderer>().material = useMaterial;
        Mesh mesh = new Mesh();
        gameObject.transform.GetComponent<MeshFilter>().mesh = mesh;

        return gameObject;
    }

    public static void UpdateMesh(GameObject gameObject, IModel model)
    {
        Mesh mesh = gameObject.transform.GetComponent<MeshFilter>().mesh;

        // Vertices and triangle indices carry over in order apart from the ToUnity axis swap, and
        // normals are computed from the resulting triangles.
        mesh.vertices = model.Vertices.Select(ToUnity).ToArray();
        mesh.triangles = model.Triangles.ToArray();
        mesh.RecalculateNormals();

        gameObject.GetComponent<MeshFilter>().mesh = mesh;
    }

    public static void UpdateMesh(GameObject gameObject, BasicLoader.Interface.IPart model)
    {
        Mesh mesh = gameObject.transform.GetComponent<MeshFilter>().mesh;

        mesh.vertices = model.Vertices.Select(ToUnity).ToArray();
        mesh.triangles = model.Triangles.ToArray();
        mesh.RecalculateNormals();

        gameObject.GetComponent<MeshFilter>().mesh = mesh;
        // Unlike the whole-model overload, a part also takes its position and rotation from the
        // model data.
        gameObject.transform.position = ToUnity(model.Position);

        float yaw, pitch, roll;
        // The angles are treated as radians and turned into degrees; the variables are passed as
        // pitch, yaw, roll and then used as Euler x, y, z in the order yaw, pitch, roll.
        model.Rotation.ExtractYawPitchRoll(out pitch, out yaw, out roll);
        yaw *= Mathf.Rad2Deg;
        pitch *= Mathf.Rad2Deg;
        roll *= Mathf.Rad2Deg;
        gameObject.transform.rotation = Quaternion.Euler(new Vector3(yaw, pitch, roll));
    }

    static Vector3 ToUnity(AForge.Math.Vector3 v3)
    {
        // Swaps Y and Z, so a CAD point (1, 2, 3) becomes Unity (1, 3, 2), with the source Z axis
        // becoming Unity's up axis.
        return new Vector3(v3.X, v3.Z, v3.Y);
    }
}
