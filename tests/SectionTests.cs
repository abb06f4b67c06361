/*
 * Tests how the menu and game sections swap through fade-and-load proxies. Exiting to the menu
 * streams the game out. Loading a tag fades fully in after half a second and streams the old
 * section out after that. Sections saved on the way out record themselves as inactive. Each test
 * drives the scene through console commands or proxy calls and advances the engine by seconds or
 * single steps.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SectionTests : SceneTest
{
    /// <summary>
    /// Alpha of the fade plane's image, compared to three decimal places.
    /// </summary>
    float fade => FadePlane.main.image.color.a;

    [Fact]
    public void ExitingToTheMenuAndLoadingTheGamesTagSwapsTheSections()
    {
        Command("call Exit Fade");
        Assert.False(scene.gameProxy.handle.IsValid());
        Assert.True(scene.menuProxy.target);
        Assert.Equal(0, fade, 3);

        Find<FadeAndLoadProxy>("MainMenu").LoadTag(scene.gameTag);
        // Half a second in, the fade is full and both sections are loaded; the menu is streamed
        // out only within the next two seconds.
        Engine.Run(0.5f);
        Assert.Equal(1, fade, 3);
        Assert.True(scene.gameProxy.target);
        Assert.True(scene.menuProxy.handle.IsValid());
        Engine.Run(2);
        Assert.False(scene.menuProxy.handle.IsValid());
        Assert.Equal(0, fade, 3);
        Assert.Equal("Square", Player.current.character.location.name);
        Assert.Equal(new[] { "Well Dialogue", "Tower Dialogue" }, VisibleBubbles());
        Assert.True(scene.hud.enabled);
        Assert.Contains("\"active\":false", File.ReadAllText(scene.menuProxy.savePath));
    }

    [Fact]
    public void TheOneShotResetClearsTheSavesBeforeTheNextLoad()
    {
        Command("call Player SwitchCharacter ben");
        Command("call Exit Fade");
        // The load that uses this flag clears it, and the saved switch to ben is wiped, so the
        // player is ava again.
        FadeAndLoadProxy.resetSavesBeforeNextLoad = true;
        Command("call MainMenu LoadTag GameTag");
        Assert.False(FadeAndLoadProxy.resetSavesBeforeNextLoad);
        Assert.Equal("ava", Player.current.character.identifier);
    }

    [Fact]
    public void LoadIdStreamsOutItsOwnSectionAndASavedSectionCountsAsLoading()
    {
        Command("call MainMenu LoadId game");
        Assert.False(scene.menuProxy.handle.IsValid());
        Assert.Equal(0, fade, 3);
        Assert.True(scene.gameProxy.target);

        // A section loaded from its save still reports loading until the next engine step.
        scene.menuProxy.Load();
        Assert.True(scene.menuProxy.loading);
        Engine.Step();
        Assert.False(scene.menuProxy.loading);
        Assert.True(scene.menuProxy.target);
        scene.gameProxy.StreamOutSync();
        Assert.Contains("\"active\":false", File.ReadAllText(scene.gameProxy.savePath));
    }
}
