using UnityEngine;

/// <summary>
/// Plays the promo build's sounds for grabbing and releasing its parts. HackedHand uses the
/// indices 0 to 6, one clip each.
/// </summary>
public class PromoHelper : MonoBehaviour
{
    public AudioSource source;
    public AudioClip[] clips;

    public void PlaySound(int index)
    {
        source.clip = clips[index];
        source.Play();
    }
}
