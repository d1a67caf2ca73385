using GILES;
using UnityEngine;
using UnityEngine.UI;

public class OpenUserStatWindow : MonoBehaviour
{
    /// <summary>
    /// The Text on this object must hold the user's name exactly as GetUserByName expects it.
    /// </summary>
    public void Clicked()
    {
        pb_MonoBehaviourSingleton<UserStatManager>.instance.ShowStats(pb_MonoBehaviourSingleton<UserManager>.instance
                                                                         .GetUserByName(GetComponent<Text>().text));
    }
}
