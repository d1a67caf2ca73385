using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using GILES;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Step that asks the quiz chosen in its dropdown (a .qiz file of StreamingAssets/quizes, written
/// as LoadQuizButton reads it) on the quiz panel of TablePositionSetter. The panel holds a Text
/// named "Question", one Toggle per answer (A to D, label in the toggle's Text) and the Button that
/// submits. The answer is right when exactly the correct toggles are on; it is recorded with
/// SavedUser.QuizAnswered. A right answer fires output 0, a wrong one or a timeout output 1 when
/// there is one.
/// </summary>
public class QuizAction : ActionObject, ISerializable
{
    public Dropdown selector;
    [HideInInspector]
    public string quizName;

    private bool[] correct;
    private float shownAt;
    private Transform panel;
    private Button submit;
    private bool asking;

    public override void Start()
    {
        base.Start();
        FillDropdown();
        selector.onValueChanged.AddListener(OnDropdownChanged);
    }

    private void FillDropdown()
    {
        selector.ClearOptions();
        string folder = Path.Combine(Application.streamingAssetsPath, "quizes");
        if (Directory.Exists(folder))
        {
            foreach (string file in Directory.GetFiles(folder, "*.qiz"))
            {
                selector.options.Add(new Dropdown.OptionData(Path.GetFileName(file)));
            }
        }

        int index = selector.options.FindIndex(o => o.text == quizName);
        if (index >= 0)
        {
            selector.SetValueWithoutNotify(index);
        }
        else if (selector.options.Count > 0)
        {
            OnDropdownChanged(0);
        }
    }

    public void OnDropdownChanged(int value)
    {
        quizName = selector.options[value].text;
    }

    public override void Triggered(string id)
    {
        base.Triggered(id);
        string[] lines;
        try
        {
            lines = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "quizes", quizName)).Split('\n');
        }
        catch (Exception e)
        {
            // A missing quiz does not stop the training.
            Debug.LogError("Quiz " + quizName + " could not be read: " + e.Message);
            TriggerOutput(outPuts[0].name);
            return;
        }

        panel = TablePositionSetter.instance.quizPanel;
        Toggle[] toggles = panel.GetComponentsInChildren<Toggle>(true);
        correct = new bool[Math.Min(toggles.Length, 4)];
        panel.Find("Question").GetComponent<Text>().text = Decode(lines[5]);
        for (int i = 0; i < correct.Length; i++)
        {
            string answer = Decode(lines[6 + i]);
            correct[i] = Convert.ToBoolean(lines[1 + i].Trim());
            toggles[i].isOn = false;
            toggles[i].GetComponentInChildren<Text>(true).text = answer;
            // Unused answers are hidden.
            toggles[i].gameObject.SetActive(answer != "");
        }

        submit = panel.GetComponentInChildren<Button>(true);
        submit.onClick.AddListener(Submit);
        panel.gameObject.SetActive(true);
        shownAt = Time.time;
        asking = true;

        float timeout;
        if (lines.Length > 10 && float.TryParse(Decode(lines[10]), out timeout) && timeout > 0)
        {
            StartCoroutine(Timeout(timeout));
        }
    }

    private static string Decode(string line)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(line.Trim()));
    }

    public void Submit()
    {
        Toggle[] toggles = panel.GetComponentsInChildren<Toggle>(true);
        Answered(Enumerable.Range(0, correct.Length).All(i => toggles[i].isOn == correct[i]));
    }

    private IEnumerator Timeout(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Answered(false);
    }

    private void Answered(bool success)
    {
        if (!asking)
        {
            return;
        }
        asking = false;
        StopAllCoroutines();
        submit.onClick.RemoveListener(Submit);
        panel.gameObject.SetActive(false);

        // Answers are written to the training only while a level runs.
        if (FindObjectsOfType<FinishAction>().Any(f => f.IsCounting))
        {
            SavedUser.instance.QuizAnswered(success, quizName, Time.time - shownAt);
        }

        TriggerOutput(success || outPuts.Count < 2 ? outPuts[0].name : outPuts[1].name);
        statusImg.color = success ? Color.green : Color.red;
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("quizName", quizName, typeof(string));
    }

    public QuizAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        quizName = info.GetString("quizName");
    }
}
