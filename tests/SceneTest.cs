using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's scene in a fresh save folder, as the start does, and quits it after the test.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected GameScene scene;

    protected SceneTest()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory("game").FullName;
        Debug.logEnabled = false;
        // Saves are written on the thread pool while the test holds its thread, as the engine's main thread does.
        System.Threading.ThreadPool.SetMinThreads(8, 8);
        Play();
    }

    /// <summary>Starts the program again on the same save folder, after it quits.</summary>
    protected void Play()
    {
        Engine.Play();
        scene = GameScene.Build();
        Engine.Run(3);
    }

    protected string Command(string line) => Program.Run(scene, line.Split(' '));

    protected static Character Person(string id) => Character.list[id];

    protected T Find<T>(string name) where T : Component =>
        scene.root.GetComponentsInChildren<T>(true).First(component => component.name == name);

    protected string[] VisibleBubbles() =>
        scene.root.GetComponentsInChildren<DialogueDisplay>().Where(display => display.visible).Select(display => display.name).ToArray();

    /// <summary>A tap on the screen where the bubble stands now.</summary>
    protected void TapBubble(string name)
    {
        Vector3 screen = scene.cameraRig.mainCam.WorldToScreenPoint(Find<DialogueDisplay>(name).transform.position);
        Command($"tap {screen.x} {screen.y}");
    }

    public void Dispose() => Engine.Quit();
}
