/*
 * Plays the game's sound effects and background theme, and keeps one instance alive across scene
 * loads. Awake applies the saved on/off setting to AudioListener.pause. Only the first instance
 * gathers the pooled sources from the three containers, survives scene loads and starts the theme;
 * any later copy is destroyed in Start. Sound plays a fixed source or a random one from a pool,
 * and does nothing while sounds are off.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Extensions;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public enum Sounds
    {
        explosion1,
        collision1,
        rampage,
        carsStart,
        fanfar,
        plane,
    }
    
    public static AudioManager Instance;
    public List<AudioSource> explosions;
    public List<AudioSource> collisions;
    public List<AudioSource> carsStart;
    public GameObject explosionsContainer;
    public GameObject collisionsContainer;
    public GameObject carsStartContainer;
    public AudioSource theme;
    public AudioSource rampage;
    public AudioSource fanfar;
    public AudioSource plane;
    
    public AudioListener audioListener;
    
    public static bool SoundsOn
    {
        // A missing key reads as 5, so sound starts on until the player turns it off; any positive
        // stored value means on.
        get => PlayerPrefs.GetInt("SoundsOn", 5) > 0;
        set
        {
            PlayerPrefs.SetInt("SoundsOn", value ? 5 : 0);
            // Pausing the global listener also silences the theme, which Sound never checks.
            AudioListener.pause = !value;
        }
    }

    private void Awake()
    {
        // Writing the stored value back to itself runs the setter, so AudioListener.pause matches
        // the preference as soon as the scene loads; this runs on duplicates too.
        SoundsOn = SoundsOn;
        // A duplicate created by a reloaded scene skips setup here and is removed in Start, so the
        // theme is not started twice.
        if (Instance == null)
        {
            explosions = explosionsContainer.GetComponentsInChildren<AudioSource>().ToList();
            collisions = collisionsContainer.GetComponentsInChildren<AudioSource>().ToList();
            carsStart = carsStartContainer.GetComponentsInChildren<AudioSource>().ToList();
            DontDestroyOnLoad(gameObject);
            Instance = this;
            theme.Play();
        }
    }
    private void Start()
    {
        if (Instance == this)
        {
            return;
        }

        Destroy(gameObject);
    }

    public void Sound(Sounds sound)
    {
        if (!SoundsOn)
        {
            return;
        }
        switch (sound)
        {
            case Sounds.fanfar: fanfar.Play(); break;
            case Sounds.plane: plane.Play(); break;
            case Sounds.collision1: collisions.RandomElement().Play(); break;
            case Sounds.explosion1: explosions.RandomElement().Play(); break;
            case Sounds.carsStart: carsStart.RandomElement().Play(); break;
            // Rampage is not restarted while it is already playing, so repeated triggers do not
            // cut it off and restart it.
            case Sounds.rampage:
                if (!rampage.isPlaying)
                {
                    rampage.Play();
                }
                break;
        }
    }

    /// <summary>
    /// Only plane and rampage can be stopped here; explosion1 is an explicit no-op and the other
    /// values fall through the switch.
    /// </summary>
    public void StopSound(Sounds sound)
    {
        switch (sound)
        {
            case Sounds.plane: plane.Stop(); break;
            case Sounds.explosion1: break;
            case Sounds.rampage: rampage.Stop(); break;
        }
    }

    /// <summary>
    /// Stops just rampage and plane; the theme and any pooled effects keep playing.
    /// </summary>
    public void StopAllSounds()
    {
        rampage.Stop();
        plane.Stop();
    }
}
