/*
 * Makes the assigned AudioSource, or the one on this object, loop and starts it unless it is
 * already playing.
 */
using UnityEngine;

public class HUDMusic : MonoBehaviour
{
    [SerializeField] private AudioSource music;
    private void Awake()
    {
        if(music == null)
        {
            music = GetComponent<AudioSource>();
        }
        
        music.loop = true;
        if(!music.isPlaying)
        {
            music.Play();
        }
    }
}
