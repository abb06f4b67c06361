/*
 * Plays a randomly chosen clip through one AudioSource at a given position, can repeat after a
 * random pause, and fades volume with a tween. PlayRandom routes the source to a mixer group on
 * first use, starts a clip and starts a coroutine that waits for it to end. The coroutine then
 * either plays again or calls StopPlaying, which fires onFinishedPlaying, clears its listeners and
 * destroys the object. FadeIn and FadeOut move the volume between zero and the level captured in
 * Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
public class AudioGroup : MonoBehaviour
{
    public List<AudioClip> clips;
    public AudioSource source;
    public string mixerGroupPath;
    Tween fadeTween = new Tween();
    AudioClip lastPlayedClip;
    public AnimationCurve fadeEasing;
    /// <summary>
    /// Volume the source had at Awake; FadeIn ramps up to this value rather than to 1.
    /// </summary>
    float sourceMaxVolume;
    public bool startAtRandomTime;
    public float timeBetweenLoopsMin;
    public float timeBetweenLoopsMax;
    public UnityEvent onFinishedPlaying;
    bool initialized = false;

    void Awake()
    {
        sourceMaxVolume = source.volume;
    }
    public void PlayRandom(Vector3 destination)
    {
        if(!initialized)
        {
            // Uses the first group matching mixerGroupPath, looked up once and guarded by
            // initialized.
            source.outputAudioMixerGroup = Environment.current.mainMixer.FindMatchingGroups(mixerGroupPath)[0];
            initialized = true;

        }
        if(clips.Count == 0)
        {
            Debug.LogWarning("Trying to play audio from " + name + " without any audio clips to play from");
            return;
        }
        // A looping source is stopped before its clip is replaced.
        if (source.loop)
            source.Stop();
        source.gameObject.SetActive(true);
        source.transform.position = destination;
        source.clip = clips[Random.Range(0, clips.Count)];
        if (startAtRandomTime)
            source.time = Random.Range(0, source.clip.length);
        source.Play();
        StartCoroutine(WaitForFinishedPlaying());
        


    }
    public void PlayRandom(Transform location)
    {
        PlayRandom(location.position);
        source.transform.SetParent(location);
    }
    IEnumerator WaitForFinishedPlaying()
    {
        while (source.isPlaying)
        {
            yield return null;

        }
        // Plays again only while a clip is still set and the maximum pause is above zero. For
        // example, with a min of 2 and a max of 5 it waits between 2 and 5 seconds, then picks a
        // new clip at the same position.
        if (source.clip != null && timeBetweenLoopsMax > 0)
        {

            yield return new WaitForSeconds(Random.Range(timeBetweenLoopsMin, timeBetweenLoopsMax));
            PlayRandom(source.transform.position);
            yield break;
        }
        StopPlaying();
    }
    public void StopPlaying()
    {
        source.Stop();
        onFinishedPlaying.Invoke();
        onFinishedPlaying.RemoveAllListeners();
        Destroy(gameObject);
    }
    public void PlayRandom()
    {
        PlayRandom(transform.position);
    }
    public void FadeIn(float time)
    {
        if (!source)
            return;
        PlayRandom();
        fadeTween.Cancel();
        FadeFromTo(0, sourceMaxVolume, time);

    }
    public void FadeOut(float time)
    {
        if (!source)
            return;
        fadeTween.Cancel();
        FadeFromTo(source.volume, 0, time);
        // Clearing the clip keeps WaitForFinishedPlaying from starting another loop once the
        // source stops.
        fadeTween.onFinished += () =>
        {
            source.Stop();
            onFinishedPlaying.Invoke();
            onFinishedPlaying.RemoveAllListeners();
            source.clip = null;
        };
    }

    void FadeFromTo(float from, float to, float time)
    {
        gameObject.SetActive(true);
        fadeTween.Set(FadeOp, time, fadeEasing, from, to);
        fadeTween.Start();
    }
    void FadeOp(float amount)
    {
        source.volume = amount;
    }
}
