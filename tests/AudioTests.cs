/*
 * Exercises AudioGroup, InvokeAudioGroup, InvokePersistentAudioGroup, the listener singleton and
 * the environment mixer inside the scene that SceneTest supplies. Tests advance time with
 * Engine.Run and Engine.Step, then read the result off components, the mixer or the save file.
 * Most build a group through Group, whose finished handler bumps the shared finished counter, so a
 * test can tell whether the group reported its end. The timings in the assertions rest on the
 * one-second clip that Group creates.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class AudioTests : SceneTest
{
    /// <summary>
    /// Counts onFinishedPlaying calls from groups built by Group. It starts at zero in each test
    /// because xUnit makes a new test-class instance per test.
    /// </summary>
    int finished;

    /// <summary>
    /// Builds the object inactive, wires an AudioSource at volume 0.8 and an AudioGroup to it, then
    /// activates it, so Unity's activation callbacks already see every field set. pause sets both
    /// loop-gap bounds, which gives a fixed gap between replays.
    /// </summary>
    AudioGroup Group(float pause = 0)
    {
        GameObject obj = GameScene.Child(scene.root, "Group");
        obj.SetActive(false);
        AudioSource source = GameScene.Add<AudioSource>(obj, audio => audio.volume = 0.8f);
        AudioGroup group = GameScene.Add<AudioGroup>(obj, g =>
        {
            (g.source, g.mixerGroupPath, g.fadeEasing) = (source, "SFX", scene.easing.curve);
            g.timeBetweenLoopsMin = g.timeBetweenLoopsMax = pause;
            // One channel, 44100 samples at 44100 Hz: a clip of exactly one second, which every
            // timing below counts on.
            g.clips.Add(AudioClip.Create("clip", 44100, 1, 44100, false));
            g.onFinishedPlaying.AddListener(() => finished++);
        });
        obj.SetActive(true);
        return group;
    }

    [Fact]
    public void PlayRandomPlaysThroughTheMatchingMixerGroupThenDestroysTheGroup()
    {
        AudioGroup group = Group();
        group.PlayRandom();
        Assert.True(group.source.isPlaying);
        Assert.Equal("Master/SFX", group.source.outputAudioMixerGroup.name);
        // At 0.9 s the one-second clip is still playing, so the group must still exist.
        Engine.Run(0.9f);
        Assert.True(group != null);
        Engine.Run(0.2f);
        // By 1.1 s the clip has ended and the group is destroyed. Unity's overloaded == makes a
        // destroyed object compare equal to null.
        Assert.True(group == null);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void PlayRandomWithALoopPauseReplaysAfterThePause()
    {
        AudioGroup group = Group(0.5f);
        group.PlayRandom();
        // With a 0.5 s gap, the clip ends at 1.0 s, so at 1.2 s the source is idle. By 1.7 s the
        // gap is over and it plays again. finished stays 0 because looping never ends the group.
        Engine.Run(1.2f);
        Assert.False(group.source.isPlaying);
        Engine.Run(0.5f);
        Assert.True(group.source.isPlaying);
        Assert.Equal(0, finished);
    }

    [Fact]
    public void FadeInRampsToTheSourceVolumeAndFadeOutStopsTheGroup()
    {
        AudioGroup group = Group();
        // Looping keeps the clip from ending on its own during this two-second test, so only
        // FadeOut can stop it.
        group.source.loop = true;
        group.FadeIn(1);
        Engine.Run(0.5f);
        // Halfway through a one-second fade to 0.8 the volume is near 0.4. The range allows for
        // the easing and frame timing.
        Assert.InRange(group.source.volume, 0.35f, 0.45f);
        Engine.Run(0.6f);
        Assert.Equal(0.8f, group.source.volume);
        group.FadeOut(1);
        Engine.Run(0.5f);
        Assert.InRange(group.source.volume, 0.35f, 0.45f);
        Assert.True(group.source.isPlaying);
        Engine.Run(0.6f);
        Assert.True(group == null);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void InvokeSpawnsAPlayingChimeOnceLoadedThenAtOnce()
    {
        // Two Invoke calls in one frame spawn nothing yet. After one Step both groups exist and
        // play. A third Invoke then spawns at once, and after 1.1 s every one-second chime has
        // removed itself.
        var chimes = Find<InvokeAudioGroup>("Chimes");
        chimes.Invoke();
        chimes.Invoke();
        Assert.Empty(chimes.GetComponentsInChildren<AudioGroup>());
        Engine.Step();
        Assert.Equal(2, chimes.GetComponentsInChildren<AudioGroup>().Count(group => group.source.isPlaying));
        chimes.Invoke();
        Assert.Equal(3, chimes.GetComponentsInChildren<AudioGroup>().Length);
        Engine.Run(1.1f);
        Assert.Empty(chimes.GetComponentsInChildren<AudioGroup>());
    }

    [Fact]
    public void PersistentGroupLoadsAndFadesInOnceThenFadesOutAndStops()
    {
        // Two FadeIn calls before the next frame still yield a single group. After the fade
        // completes, another FadeIn leaves the volume at 1 instead of restarting it. FadeOut then
        // passes about 0.5 halfway and, when done, clears audioGroup.
        var ambience = Find<InvokePersistentAudioGroup>("Ambience");
        ambience.FadeIn(1);
        ambience.FadeIn(1);
        Engine.Step();
        AudioGroup group = Assert.Single(ambience.GetComponentsInChildren<AudioGroup>());
        Assert.True(group.source.isPlaying);
        Engine.Run(1.1f);
        ambience.FadeIn(1);
        Engine.Step();
        Assert.Equal(1, group.source.volume);
        ambience.FadeOut(1);
        Engine.Run(0.5f);
        Assert.InRange(group.source.volume, 0.4f, 0.6f);
        Engine.Run(0.6f);
        Assert.True(ambience.audioGroup == null);
    }

    [Fact]
    public void NewestListenerSingletonDestroysThePreviousListenerOnly()
    {
        // Keeps the listener already present, so the test can check that the new singleton
        // destroys it while the main camera's object remains.
        AudioListener previous = AudioListenerSingleton.current;
        GameObject obj = GameScene.Child(scene.root, "Listener");
        obj.SetActive(false);
        AudioListener listener = GameScene.Add<AudioListener>(obj);
        GameScene.Add<AudioListenerSingleton>(obj, s => s.listener = listener);
        obj.SetActive(true);
        Engine.Step();
        Assert.Same(listener, AudioListenerSingleton.current);
        Assert.True(previous == null);
        Assert.True(scene.cameraRig.mainCam.gameObject != null);
    }

    [Fact]
    public void SetParameterTweensTheMixerAndSavesAFrameLater()
    {
        string path = scene.environment.path;
        // The mixer value tweens to -20 over one second. No save file exists straight after the
        // call, and halfway the value reads between -11 and -9.
        scene.environment.SetParameter("MusicVolume", -20, 1);
        Assert.False(File.Exists(path));
        Engine.Run(0.5f);
        scene.mixer.GetFloat("MusicVolume", out float half);
        Assert.InRange(half, -11, -9);
        Engine.Run(0.6f);
        scene.mixer.GetFloat("MusicVolume", out float end);
        Assert.Equal(-20, end);
        // The save is not guaranteed to be on disk when Run returns, so the test polls for a
        // non-empty file for up to 5000 ms.
        SpinWait.SpinUntil(() => File.Exists(path) && new FileInfo(path).Length > 0, 5000);
        var saved = JsonUtility.FromJson<Environment.SaveData>(File.ReadAllText(path));
        // The save holds parallel arrays, with each key and its value at the same index.
        Assert.Equal(new[] { "MusicVolume" }, saved.alteredParamKeys);
        Assert.Equal(new[] { -20f }, saved.alteredParamValues);
    }

    // Guards a past fault: a second Load threw on a key already there.
    [Fact]
    public void LoadingTheSameSaveTwiceSetsTheMixerValue()
    {
        // Keys and values are parallel arrays, the same shape SetParameter writes.
        string json = "{\"alteredParamKeys\":[\"SFXVolume\"],\"alteredParamValues\":[-5]}";
        scene.environment.Load(json);
        scene.environment.Load(json);
        scene.mixer.GetFloat("SFXVolume", out float value);
        Assert.Equal(-5, value);
    }
}
