using System;
using System.IO;
using System.Text;
using GILES;
using GILES.Interface;
using UnityEngine;
using UnityEngine.UI;

public class LoadQuizButton : pb_ToolbarButton
{
    public pb_FileDialog dialogPrefab;
    public InputField Q, A,B,C,D;
    public Dropdown type;
    public Toggle Ta,Tb,Tc,Td;
    public InputField timeout;
    

    public override string tooltip 
    { 
        get { return Macro.T("BTN_LOAD_QUIZ"); } 
    }

    public void OpenLoadPanel()
    {
        pb_FileDialog fileDialog = Instantiate(dialogPrefab);

        fileDialog.SetDirectory(Application.streamingAssetsPath);
        fileDialog.isFileBrowser = true;
        fileDialog.filePattern = "*.qiz";
        fileDialog.AddOnSaveListener(OnOpen);
        pb_ModalWindow.SetContent(fileDialog.gameObject);
        pb_ModalWindow.SetTitle("TXT_OPEN_QUIZ_FILE");
        pb_ModalWindow.Show();
    }
    void OnOpen(string path)
    {
        // Split only on '\n'. A file with fewer than ten lines throws before the optional timeout
        // is reached.
        string[] settings = File.ReadAllText(path).Split('\n');

        // The number is the option index, so "1" selects the second option.
        type.value = Convert.ToInt32(settings[0]);
        // Convert.ToBoolean accepts "True" or "False" in any letter case.
        Ta.isOn = Convert.ToBoolean(settings[1]);
        Tb.isOn = Convert.ToBoolean(settings[2]);
        Tc.isOn = Convert.ToBoolean(settings[3]);
        Td.isOn = Convert.ToBoolean(settings[4]);

        Q.text = Encoding.UTF8.GetString(Convert.FromBase64String(settings[5]));
        A.text = Encoding.UTF8.GetString(Convert.FromBase64String(settings[6]));
        B.text = Encoding.UTF8.GetString(Convert.FromBase64String(settings[7]));
        C.text = Encoding.UTF8.GetString(Convert.FromBase64String(settings[8]));
        D.text = Encoding.UTF8.GetString(Convert.FromBase64String(settings[9]));
        try{
            timeout.text = Encoding.UTF8.GetString(Convert.FromBase64String(settings[10]));
        }
        catch(Exception){

        }
    }
}
