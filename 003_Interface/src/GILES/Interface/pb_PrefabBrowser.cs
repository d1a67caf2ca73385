/*
 * Builds a browser of clickable asset buttons and sorts each one into a container object chosen by
 * its LoadPanel value. The assets come from three sources: Resources, loaded asset bundles, and
 * objects passed to AddGameObject. They are all held in the prefabs dictionary. After any change,
 * every container is emptied and a button is created again for each live entry, so every method
 * that alters prefabs ends by calling ClearPanel and rebuilding. Start sets the static instance,
 * builds the first buttons, then passes the top-level StreamingAssets entries to
 * FileDragAndDrop.ThreadedLoad. SearchFilter hides buttons that fail a name or tag match, then
 * runs RefreshPanel.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


namespace GILES.Interface
{
	/// <summary>
	/// Interface logic for the prefab browser.
	/// </summary>
	public class pb_PrefabBrowser : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Start, so it stays null until this component has started.
		/// </summary>
		public static pb_PrefabBrowser instance;

		public GameObject Models;

		public GameObject Videos;

		public GameObject Pictures;

		public GameObject Sounds;
		
		public GameObject Helps;

		public GameObject Unknown;
		
		public GameObject POIPrefab;
		
		public GameObject PrefabBrowserDeleteButton;

		public Scrollbar scrollbar;

		/// <summary>
		/// Maps every asset shown to the panel it belongs in. Because the asset is the key, adding
		/// the same GameObject twice makes Dictionary.Add throw.
		/// </summary>
		private readonly Dictionary<GameObject, LoadPanel> prefabs = new Dictionary<GameObject, LoadPanel>();
		/// <summary>
		/// Holds only the entries added through AddGameObject, with their panels, so Reload can put
		/// them back after it clears prefabs.
		/// </summary>
		private readonly Dictionary<GameObject, LoadPanel> uploadedModels = new Dictionary<GameObject, LoadPanel>();

		private readonly List<string> filePaths = new List<string>();

		/// <summary>
		/// Kept so Reload can load the bundles' GameObjects again and OnDestroy can unload them.
		/// </summary>
		private readonly List<AssetBundle> assetBundles = new List<AssetBundle>();

		/// <summary>
		/// Chooses the container a button is parented to. None, and any value not listed in the
		/// switches, goes to Unknown.
		/// </summary>
		public enum LoadPanel : byte
		{
			None,
			Models,
			Videos,
			Pictures,
			Sounds,
			Helps
		}

		private void Start()
		{
			instance = this;
			// Every resource is registered with None. In Start the switch therefore always takes
			// the default branch, and all buttons land under Unknown.
			foreach (var prefabRes in pb_ResourceManager.LoadAll<GameObject>())
			{
				prefabs.Add(prefabRes, LoadPanel.None);
			}

			foreach (var prefab in prefabs)
			{
				GameObject ob = null;
				switch (prefab.Value)
				{
					case LoadPanel.Models:
						ob = pb_ObjectUtility.AddChild(Models);
						break;
					case LoadPanel.Videos:
						ob = pb_ObjectUtility.AddChild(Videos);
						break;
					case LoadPanel.Pictures:
						ob = pb_ObjectUtility.AddChild(Pictures);
						break;
					case LoadPanel.Sounds:
						ob = pb_ObjectUtility.AddChild(Sounds);
						break;
					case LoadPanel.Helps:
						ob = pb_ObjectUtility.AddChild(Helps);
						break;
					default:
						ob = pb_ObjectUtility.AddChild(Unknown);
						break;
				}

				var button = ob.AddComponent<pb_PrefabBrowserItemButton>();
				button.asset = prefab.Key;
				button.Initialize(false);
				// Every entry refreshes the inspector and opens its properties when clicked.
				button.onClick.AddListener(pb_Hierarchy.instance.RebuildInspector);
				button.onClick.AddListener(() => { PropertiesHelper.instance.OpenAsset(button); button.forceRender = true; });
				// Each button also gets its own delete-button instance as a child.
				Instantiate(PrefabBrowserDeleteButton, button.transform);
			}

			// Top-level files and directories are merged into one list. FindObjectOfType returns
			// null if no FileDragAndDrop exists in the scene, and the call would then throw.
			var stringPathList = Directory.GetFiles(Application.streamingAssetsPath).ToList();
			var stringPathDirList = Directory.GetDirectories(Application.streamingAssetsPath).ToList();
			var stringPaths = stringPathList.Concat(stringPathDirList);
			StartCoroutine(FindObjectOfType<FileDragAndDrop>().ThreadedLoad(stringPaths.ToList(), false));
		}

		private void OnDestroy()
		{
			// Unload(true) also destroys the objects already loaded from each bundle, so buttons
			// that point at them end up with destroyed assets.
			foreach (var ab in assetBundles)
				ab.Unload(true);
		}

		/// <summary>
		/// Clears the current browser and re-populates it. Use this when you know a prefab
		/// has been modified.
		/// </summary>
		public void Reload()
		{
			// Builds prefabs again in a fixed order: first resources, then each bundle's
			// GameObjects, then uploads with their stored panels. An asset that appears in two
			// sources makes Add throw partway through the rebuild.
			prefabs.Clear();
			ClearPanel();
			foreach (var prefabRes in pb_ResourceManager.LoadAll<GameObject>())
			{
				prefabs.Add(prefabRes, LoadPanel.None);
			}

			foreach (var ab in assetBundles)
				foreach (var asset in ab.LoadAllAssets<GameObject>())
					prefabs.Add(asset, LoadPanel.None);

			foreach (var prefab in uploadedModels)
			{
				prefabs.Add(prefab.Key, prefab.Value);
			}

			foreach (var prefab in prefabs)
			{
				// Skips assets destroyed since they were registered, such as bundle objects
				// unloaded elsewhere.
				if(prefab.Key == null)
					continue;
				GameObject ob = null;
				switch (prefab.Value)
				{
					case LoadPanel.Models:
						ob = pb_ObjectUtility.AddChild(Models);
						break;
					case LoadPanel.Videos:
						ob = pb_ObjectUtility.AddChild(Videos);
						break;
					case LoadPanel.Pictures:
						ob = pb_ObjectUtility.AddChild(Pictures);
						break;
					case LoadPanel.Sounds:
						ob = pb_ObjectUtility.AddChild(Sounds);
						break;
					case LoadPanel.Helps:
						ob = pb_ObjectUtility.AddChild(Helps);
						break;
					default:
						ob = pb_ObjectUtility.AddChild(Unknown);
						break;
				}

				var button = ob.AddComponent<pb_PrefabBrowserItemButton>();
				button.asset = prefab.Key;
				// Only uploads get a non-empty path here.
				button.fullFilePath = FilePathOf(prefab.Key);
				button.Initialize(false);
				button.onClick.AddListener(pb_Hierarchy.instance.RebuildInspector);
				button.onClick.AddListener(() => { PropertiesHelper.instance.OpenAsset(button); button.forceRender = true; });
				Instantiate(PrefabBrowserDeleteButton, button.transform);
			}
		}

		public void AddBundle(AssetBundle ab)
		{
			// Registering the bundle lets later Reload calls include it. All of its GameObjects
			// are placed under Unknown.
			assetBundles.Add(ab);
			foreach (var asset in ab.LoadAllAssets<GameObject>())
				prefabs.Add(asset, LoadPanel.None);

			foreach (var asset in ab.GetAllAssetNames())
				Debug.Log(asset);

			// Rebuilds the whole list rather than adding just the new assets, so earlier buttons
			// are destroyed and created again.
			ClearPanel();
			foreach (var prefab in prefabs)
			{
				if(prefab.Key == null)
					continue;
				GameObject ob = null;
				switch (prefab.Value)
				{
					case LoadPanel.Models:
						ob = pb_ObjectUtility.AddChild(Models);
						break;
					case LoadPanel.Videos:
						ob = pb_ObjectUtility.AddChild(Videos);
						break;
					case LoadPanel.Pictures:
						ob = pb_ObjectUtility.AddChild(Pictures);
						break;
					case LoadPanel.Sounds:
						ob = pb_ObjectUtility.AddChild(Sounds);
						break;
					case LoadPanel.Helps:
						ob = pb_ObjectUtility.AddChild(Helps);
						break;
					default:
						ob = pb_ObjectUtility.AddChild(Unknown);
						break;
				}

				var button = ob.AddComponent<pb_PrefabBrowserItemButton>();
				button.asset = prefab.Key;
				button.fullFilePath = FilePathOf(prefab.Key);
				button.Initialize(false);
				button.onClick.AddListener(pb_Hierarchy.instance.RebuildInspector);
				button.onClick.AddListener(() => { PropertiesHelper.instance.OpenAsset(button); button.forceRender = true; });
				Instantiate(PrefabBrowserDeleteButton, button.transform);
			}
		}
		
		// filePaths grows with uploadedModels, so an upload's path sits at its index there; other
		// entries have none.
		string FilePathOf(GameObject asset)
		{
			return uploadedModels.ContainsKey(asset) ? filePaths[uploadedModels.Keys.ToList().IndexOf(asset)] : "";
		}

		public void AddGameObject(GameObject gobject, LoadPanel panel = LoadPanel.None, string filePath = "")
		{
			// All three collections are updated together. If the asset is already in prefabs, this
			// Add throws before the other two run, which keeps uploadedModels and filePaths the
			// same length.
			prefabs.Add(gobject, panel);
			uploadedModels.Add(gobject, panel);
			filePaths.Add(filePath);
			ClearPanel();
            foreach (var prefab in prefabs)
            {
	            // Entries whose asset has been destroyed compare equal to null under Unity's
	            // overloaded equality and get no button.
	            if(prefab.Key == null)
		            continue;
            	
	            GameObject ob;
				switch (prefab.Value)
				{
					case LoadPanel.Models:
						ob = pb_ObjectUtility.AddChild(Models);
						break;
					case LoadPanel.Videos:
						ob = pb_ObjectUtility.AddChild(Videos);
						break;
					case LoadPanel.Pictures:
						ob = pb_ObjectUtility.AddChild(Pictures);
						break;
					case LoadPanel.Sounds:
						ob = pb_ObjectUtility.AddChild(Sounds);
						break;
					case LoadPanel.Helps:
						ob = pb_ObjectUtility.AddChild(Helps);
						break;
					default:
						ob = pb_ObjectUtility.AddChild(Unknown);
						break;
				}

				var button = ob.AddComponent<pb_PrefabBrowserItemButton>();
				button.asset = prefab.Key;
				button.fullFilePath = FilePathOf(prefab.Key);
				button.Initialize(false);
				button.onClick.AddListener(pb_Hierarchy.instance.RebuildInspector);
				button.onClick.AddListener(() => { PropertiesHelper.instance.OpenAsset(button); button.forceRender = true; });
				Instantiate(PrefabBrowserDeleteButton, button.transform);
            }
		}
		
		/// <summary>
		/// Coroutine that checks prefabs once per frame until an asset named tcName appears. It
		/// then adds a TagCloud to that asset and stops. Data "a\nb" gives the tags ["a","b"],
		/// while "a\r\nb" gives ["a\r","b"]. If no asset with that name ever appears, it keeps
		/// running forever.
		/// </summary>
		public IEnumerator AddTagCloud(string tcName, byte[] data)
		{
			bool set = false;
			while (!set)
			{
				foreach (var prefab in prefabs)
				{
					if (prefab.Key.name == tcName)
					{
						// The component goes on the registered asset itself, not on its button.
						// Only the first asset with a matching name gets it.
						var tagCloud = prefab.Key.AddComponent<TagCloud>();
						tagCloud.filePath = tcName;
						var tags = System.Text.Encoding.UTF8.GetString(data);
						tagCloud.tags = tags.Split('\n').ToList();
						set = true;
						break;
					}
				}

				if (!set)
					yield return null;
			}
			
			yield return null;
		}

		/// <summary>
		/// Destroy takes effect at the end of the frame. The old children still exist while the
		/// caller's rebuild loop runs in the same frame.
		/// </summary>
		private void ClearPanel()
		{
			foreach (Transform child in Models.transform)
				Destroy(child.gameObject);

			foreach (Transform child in Pictures.transform)
				Destroy(child.gameObject);
			
			foreach (Transform child in Sounds.transform)
				Destroy(child.gameObject);
			
			foreach (Transform child in Videos.transform)
				Destroy(child.gameObject);

			foreach (Transform child in Helps.transform)
			{
				// The AddNewPOI child under Helps is kept through every rebuild and is never
				// filtered.
				if (child.name != "AddNewPOI")
				{
					Destroy(child.gameObject);
				}
			}

			foreach (Transform child in Unknown.transform)
				Destroy(child.gameObject);
		}

		/// <summary>
		/// Returns the asset associated with a loaded prefab name.
		/// </summary>
		public GameObject GetPrefabFromName(string goName)
		{
			// Removes every "(Clone)" from the name before comparing, so an instantiated
			// "Chair(Clone)" finds the asset "Chair". The first match in dictionary order wins.
			foreach (var prefab in prefabs)
			{
				if (prefab.Key.name == goName.Replace("(Clone)", ""))
				{
					return prefab.Key;
				}
			}
			
			// "POI" falls back to POIPrefab only when no registered asset has that name.
			if(goName == "POI")
				return POIPrefab;

			return null;
		}
		
		public void SearchFilter(string value)
		{
			// A null filter throws here, so emptyValue is only true for "". An empty filter shows
			// every button.
			value = value.ToLower();
			var emptyValue = string.IsNullOrEmpty(value);

			foreach (Transform child in Models.transform)
			{
				// The name test runs first, so TagCloud is only read when the name does not match
				// and the filter is not empty; only built-in and bundle assets (Unknown) have none.
				child.gameObject.SetActive((child.GetComponent<pb_PrefabBrowserItemButton>().asset.name.ToLower().Contains(value) || emptyValue || child.GetComponent<pb_PrefabBrowserItemButton>().asset.GetComponent<TagCloud>().SearchHelp(value)));
			}

			foreach (Transform child in Pictures.transform)
			{
				child.gameObject.SetActive((child.GetComponent<pb_PrefabBrowserItemButton>().asset.name.ToLower().Contains(value) || emptyValue || child.GetComponent<pb_PrefabBrowserItemButton>().asset.GetComponent<TagCloud>().SearchHelp(value)));
			}

			foreach (Transform child in Sounds.transform)
			{
				child.gameObject.SetActive((child.GetComponent<pb_PrefabBrowserItemButton>().asset.name.ToLower().Contains(value) || emptyValue || child.GetComponent<pb_PrefabBrowserItemButton>().asset.GetComponent<TagCloud>().SearchHelp(value)));
			}

			foreach (Transform child in Videos.transform)
			{
				child.gameObject.SetActive((child.GetComponent<pb_PrefabBrowserItemButton>().asset.name.ToLower().Contains(value) || emptyValue || child.GetComponent<pb_PrefabBrowserItemButton>().asset.GetComponent<TagCloud>().SearchHelp(value)));
			}

			foreach (Transform child in Helps.transform)
			{
				if (child.name != "AddNewPOI")
				{
					child.gameObject.SetActive((child.GetComponent<pb_PrefabBrowserItemButton>().asset.name.ToLower().Contains(value) || emptyValue || child.GetComponent<pb_PrefabBrowserItemButton>().asset.GetComponent<TagCloud>().SearchHelp(value)));
				}
			}

			// TryGetComponent makes an Unknown button without a TagCloud simply fail the tag test
			// instead of throwing.
			foreach (Transform child in Unknown.transform)
			{
				child.gameObject.SetActive((child.GetComponent<pb_PrefabBrowserItemButton>().asset.name.ToLower().Contains(value) || emptyValue || child.GetComponent<pb_PrefabBrowserItemButton>().asset.TryGetComponent(out TagCloud tags) && tags.SearchHelp(value)));
			}

			// Started after every panel has been filtered, so the refresh sees the final active
			// states.
			StartCoroutine(RefreshPanel());
		}


		internal IEnumerator RefreshPanel()
		{
			// Waits until the frame has rendered, turns off this object's direct children, waits
			// for the next fixed update, then turns them all back on. The panels' own buttons are
			// not touched here.
			yield return new WaitForEndOfFrame();
			foreach (Transform child in transform)
				child.gameObject.SetActive(false);
			yield return new WaitForFixedUpdate();
			foreach (Transform child in transform)
				child.gameObject.SetActive(true);
		}
	}
}
