/*
 * On click, looks up the user whose name is this object's Text label and shows that user's stats.
 */
using GILES;
using UnityEngine;
using UnityEngine.UI;

public class OpenUserStatWindow : MonoBehaviour
{
    public void Clicked()
    {
        UserStatManager.instance.ShowStats(UserManager.instance
                                                                         .GetUserByName(GetComponent<Text>().text));
    }
}
