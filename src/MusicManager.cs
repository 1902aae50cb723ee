/*
 * Plays background music through one persistent AudioSource, switching songs either at once or by
 * cross-fading over about a second, frame by frame inside a coroutine. Play starts a Fade
 * coroutine for the requested clip and cancels the previous one; FadeOutMusic lowers the current
 * song to silence. The two coroutines coordinate through shared fields: currentSong is what the
 * source was switched to, waitClip is a song others must let finish, and fadeoutClip marks a song
 * being faded out. Awake must run first, since every static call goes through instance.
 */
using UnityEngine;
using System.Collections;

public class MusicManager : UnityEngine.MonoBehaviour
{
    
    /// <summary>
    /// Fade compares each request against this to tell a new song from one that is still fading in.
    /// </summary>
    private AudioClip currentSong;
    private AudioSource mysource;
    /// <summary>
    /// Set by a request with wait; a different song requested while this one plays holds off until
    /// it ends.
    /// </summary>
    private AudioClip waitClip;
    /// <summary>
    /// Clearing it ends a running FadeOut, and a Fade whose clip matches it ends as well.
    /// </summary>
    private AudioClip fadeoutClip;
    private Coroutine fading;

    public static MusicManager instance;
    // Use this for initialization
    void Awake()
    {

        // Only the first instance survives; a later copy, such as one in a reloaded scene,
        // destroys its own object.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(this);
        instance = this;
        mysource = GetComponent<AudioSource>();

    }

    public static void Play(AudioSource source, bool wait, bool fade, bool loop)
    {
        // Only the clip of the passed source is used; playback always happens on this object's own
        // AudioSource. A newer change takes over from a fade that is still running.
        if (instance.fading != null)
            instance.StopCoroutine(instance.fading);
        instance.fading = instance.StartCoroutine(instance.Fade(instance.mysource, source.clip, wait, fade, loop));
    }

    public static void FadeOutMusic()
    {
        // This coroutine is not stored in fading, so Play does not stop it; a Fade for the same
        // clip ends it by clearing fadeoutClip.
        instance.StartCoroutine(instance.FadeOut());
    }
    private IEnumerator FadeOut()
    {
        fadeoutClip = currentSong;
        while (true)
        {
            if (fadeoutClip == null)
                break;
            if (mysource.volume <= 0.0f)
            {
                mysource.clip = null;
                currentSong = null;
                fadeoutClip = null;
                waitClip = null;
                mysource.loop = false;
                break;
            }
            // Volume falls by the frame time, so full volume reaches zero after about one second.
            mysource.volume -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }
    private IEnumerator Fade(AudioSource source, AudioClip clip, bool wait, bool fade, bool loop)
    {
        // Asking for the song that is being faded out cancels that fade-out.
        if (fadeoutClip == clip)
        {
            fadeoutClip = null;
        }
        while (true)
        {
            if (fadeoutClip == clip)
                break;
            if (currentSong == waitClip && !source.isPlaying)
            {
                waitClip = null;
            }
            if (wait)
                waitClip = clip;

            // A music setting of -1 turns music off, and all playback state is cleared.
            if (PlayerPrefs.GetInt("music") == -1)
            {
                Debug.Log("No music for you");
                mysource.Stop();
                mysource.clip = null;
                currentSong = null;
                fadeoutClip = null;
                waitClip = null;
                mysource.loop = false;
                break;
            }
            if (clip != currentSong && waitClip != null && currentSong == waitClip && source.isPlaying)
            {
                Debug.Log("I'm " + clip.name + "Need to wait . ");
                // Waits out the rest of the current song: a 120 s clip at 90 s holds this request
                // for 30 s.
                yield return new WaitForSeconds(source.clip.length - source.time);
            }

            if (clip == currentSong && source.volume >= 1.0f)
            {
                Debug.Log("done fading " + clip.name);
                break;
            }
            if (clip != currentSong)
            {
                if (!fade)
                {
                    Debug.Log("Play without fading" + clip.name);
                    source.clip = clip;
                    currentSong = clip;
                    source.volume = 1.0f;
                    source.loop = loop;
                    source.Play();
                    if (!wait)
                        waitClip = null;
                    break;
                }
                // Fading path: lower the old song first, swap clips only at zero, then later
                // frames raise the new song.
                if (source.clip != null && source.isPlaying)
                {
                    if (source.volume > 0)
                        source.volume -= Time.deltaTime;
                    else if (source.volume <= 0.0f)
                    {
                        source.clip = clip;
                        if (!wait)
                            waitClip = null;
                        currentSong = clip;
                        source.loop = loop;
                        source.Play();
                    }
                } else
                {
                    source.clip = clip;
                    if (!wait)
                        waitClip = null;
                    source.loop = loop;
                    currentSong = clip;
                    source.volume = 0.0f;
                    source.Play();
                }

            }
            else if (source.volume < 1.0f)
            { 
                if (!source.isPlaying)
                {
                    source.Play();
                }
                // Silence to full volume takes about one second; the volume check above then ends
                // the loop.
                source.volume += Time.deltaTime;
            }
            yield return new WaitForEndOfFrame();
        }
    }
}
