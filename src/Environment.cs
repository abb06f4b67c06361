/*
 * Tweens audio mixer parameters to target values and keeps each target by key, so they can be
 * saved and applied again on load. Saves are batched: each SetParameter call raises a counter,
 * waits one frame and lowers it. Only the call that brings the counter back to zero writes to
 * disk, so several changes in one frame produce one save.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

public class Environment : MonoBehaviour, ISaveable
{
    public AudioMixer mainMixer;
    public AnimationCurve paramChangeCurve;

    Dictionary<string, float> alteredAudioParams = new Dictionary<string, float>();

    public static Environment current;
    void Awake()
    {
        current = this;
    }
    
    public void SetParameter(string key, float endValue, float duration)
    {
        // Reads the current mixer value, so a new tween starts where any earlier one had reached.
        mainMixer.GetFloat(key, out float startValue);
        (new Tween { duration = duration, onUpdated = (time) => { mainMixer.SetFloat(key, Mathf.Lerp(startValue, endValue, time)); }, easing = paramChangeCurve }).Start();
        // Stores the end value, so a save made during a fade records the target rather than the
        // value part way through.
        alteredAudioParams[key] = endValue;
        SetParamsAndSaveAsync(key, endValue);
    }
    int parametersSetThisFrame;
    async Awaitable SetParamsAndSaveAsync(string key, float endValue)
    {
        parametersSetThisFrame++;
        await Awaitable.NextFrameAsync();
        parametersSetThisFrame--;
        if (parametersSetThisFrame == 0)
            ((ISaveable)this).SaveToDisk();

    }

    #region save_load
    public class SaveData
    {
        public string[] alteredParamKeys;
        public float[] alteredParamValues;
    }

    public string SaveToJson()
    {
        SaveData saveData = new SaveData();

        // Parallel arrays, because JsonUtility does not serialize dictionaries.
        saveData.alteredParamKeys = new string[alteredAudioParams.Count];
        saveData.alteredParamValues = new float[alteredAudioParams.Count];
        int index = 0;
        foreach(var kvp in alteredAudioParams)
        {
            saveData.alteredParamKeys[index] = kvp.Key;
            saveData.alteredParamValues[index] = kvp.Value;
            index++;
        }
        return JsonUtility.ToJson(saveData);


    }
    public bool loading { get; set; }
    public void Load(string json)
    {
        var saveData = JsonUtility.FromJson<SaveData>(json);
        // Keys and values are paired by index and applied at once without tweening.
        for (int i = 0; i < saveData.alteredParamKeys.Length; i++)
        {
            alteredAudioParams[saveData.alteredParamKeys[i]] = saveData.alteredParamValues[i];
            mainMixer.SetFloat(saveData.alteredParamKeys[i], saveData.alteredParamValues[i]);
        }
    }



    public string path { get; set; }
    #endregion
}
