/*
 * Lets the user pick a .bin license file from the working directory and has UserManager check its
 * bytes. On success it hides the license window, copies the file as License.bin into the
 * persistent data path and runs the post-check step. Failures appear as popups.
 */
using System;
using System.IO;
using GILES;
using GILES.Interface;
using UnityEngine;

public class LoadLicenseButton : pb_ToolbarButton
{
	public pb_FileDialog dialogPrefab;

	public override string tooltip { get { return "Load License"; } }

	public void OpenLoadPanel()
	{
		pb_FileDialog fileDialog = Instantiate(dialogPrefab);

		fileDialog.SetDirectory(Directory.GetCurrentDirectory());
		fileDialog.isFileBrowser = true;
		fileDialog.filePattern = "*.bin";
		fileDialog.AddOnSaveListener(OnOpen);
		pb_ModalWindow.SetContent(fileDialog.gameObject);
		pb_ModalWindow.SetTitle("Open License");
		pb_ModalWindow.Show();
	}

	void OnOpen(string path)
	{
		Open(path);
	}

	public void Open(string path)
	{
		string sanitPath = pb_FileUtility.SanitizePath(path);


		// Paths starting with two backslashes, such as network shares, bypass sanitizing and are
		// used exactly as given.
		if(path.StartsWith(@"\\")) {
			sanitPath = path;
		}

		// On an invalid path the dialog stays open and a popup explains why, since the modal is
		// hidden only after this check passes.
		if (!pb_FileUtility.IsValidPath(sanitPath, ".bin"))
		{
			pb_MonoBehaviourSingleton<PopupManager>.instance.ShowPopup("Can't open license", "The selected file is in a not accessable location.");
			Debug.LogWarning(sanitPath + " not found, or file is not a License file.");
			return;
		}
		pb_ModalWindow.Hide();

        // Any exception from reading, checking or copying lands here and its message is shown.
        // Steps that already ran before the exception, such as hiding the license window, stay
        // done.
        try{
		if (pb_MonoBehaviourSingleton<UserManager>.instance.CheckLicense(File.ReadAllBytes(sanitPath)))
		{
			pb_MonoBehaviourSingleton<UserManager>.instance.licenseWindow.SetActive(false);
			File.Copy(sanitPath, Path.Combine( Application.persistentDataPath,"License.bin"));
			pb_MonoBehaviourSingleton<UserManager>.instance.AfterSuccessfulLicenseCheck();
		}
		else
		{
			pb_MonoBehaviourSingleton<PopupManager>.instance.ShowPopup("Invalid License", "The selected license file is invalid, or it's not issued for this computer.");
		}
        }
        catch(Exception e)
        {
			pb_MonoBehaviourSingleton<PopupManager>.instance.ShowPopup("Can't open license", e.Message);
			Console.WriteLine(e);
        }
	}

    
}
