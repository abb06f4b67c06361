/*
 * Runs the whole game scene and checks what a player sees: booting, saving and restoring between
 * runs, switching characters, moving characters between locations, and dialogue bubbles that are
 * tapped, scrolled, resized and turned to with keys. Tests drive the game with Command strings for
 * taps, drags, keys and method calls, and with direct calls on Person, Find and scene objects.
 * They then read VisibleBubbles and component state. WhatOneRunSavesTheNextRestores is the one
 * test here that quits and plays again, so it sees what its first run saved.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests : SceneTest
{
    [Fact]
    public void BootStreamsTheGameInAndShowsTheBubblesSeenFromThePlayersLocation()
    {
        // Each test starts after the game has streamed in: the proxy is no longer loading and
        // holds the Game save group. Ava at Square sees the Well and Tower bubbles in that order,
        // and the well bubble shows its first line.
        Assert.False(scene.gameProxy.loading);
        Assert.Equal("Game", scene.gameProxy.target.name);
        Assert.Equal("ava", Player.current.character.identifier);
        Assert.Equal("Square", Player.current.character.location.name);
        Assert.Equal(new[] { "Well Dialogue", "Tower Dialogue" }, VisibleBubbles());
        Assert.Equal("An old well at the edge of the square.", Find<DialogueDisplay>("Well Dialogue").label.text);
    }

    [Fact]
    public void WhatOneRunSavesTheNextRestores()
    {
        // Ben follows ava, and teleporting ava to Tower moves him too once a second passes.
        // Character, background colour and music volume are set by commands before Quit. After
        // Play each must be back, along with the follow link itself, which is checked by moving
        // ava to Well.
        Person("ben").Follow(Person("ava"));
        Person("ava").TeleportTo(Find<Location>("Tower"));
        Engine.Run(1);
        Command("call Player SwitchCharacter ben");
        Command("call CameraRig SetBackgroundColor dusk 1");
        Command("call Environment SetParameter musicVolume -20 1");
        Engine.Quit();

        Play();
        Assert.Equal("ben", Player.current.character.identifier);
        Assert.Equal("Tower", Person("ava").location.name);
        Assert.Equal("Tower", Person("ben").location.name);
        Assert.Same(Person("ava"), Person("ben").followingCharacter);
        Person("ava").MoveTo(Find<Location>("Well"));
        Assert.Equal("Well", Person("ben").location.name);
        // A red channel of 0.9 after the restart shows that the dusk colour survived the save.
        Assert.Equal(0.9f, scene.cameraRig.mainCam.backgroundColor.r, 3);
        Assert.True(scene.mixer.GetFloat("musicVolume", out float volume) && volume == -20);
        Assert.True(scene.gameProxy.target && scene.menuProxy.target);
    }

    [Fact]
    public void SaveGroupsWriteTheirFilesAndClearThem()
    {
        // SaveSync writes at once, so each file read can follow straight away. The player's file
        // records the current character ID. ClearSaveData on the game group deletes the player's
        // file but keeps the proxy's save, while ClearSceneSaveData empties the whole persistent
        // data folder.
        SaveGroup game = scene.gameProxy.target;
        game.SaveSync();
        Assert.Contains("\"currentCharID\":\"ava\"", File.ReadAllText(Player.current.path));
        Player.current.SwitchCharacter("carl");
        game.SaveSync();
        Assert.Contains("\"currentCharID\":\"carl\"", File.ReadAllText(Player.current.path));
        game.ClearSaveData();
        Assert.False(File.Exists(Player.current.path));
        Assert.True(File.Exists(scene.gameProxy.savePath));
        SaveGroup.ClearSceneSaveData();
        Assert.Empty(Directory.GetFiles(Application.persistentDataPath));
    }

    [Fact]
    public void SwitchingCharacterMovesTheViewAndTheBubblesSeen()
    {
        // Switching to ben moves the camera rig to his location, Well, puts the main camera at the
        // rig's centre, and changes the visible bubbles to those seen from there, including ben's
        // own.
        Command("call Player SwitchCharacter ben");
        Assert.Equal("ben", Player.current.character.identifier);
        Assert.True(scene.cameraRig.transform.position == Find<Location>("Well").transform.position);
        Assert.True(scene.cameraRig.mainCam.transform.position == scene.cameraRig.transform.position);
        Assert.Equal(new[] { "Square Dialogue", "Tower Dialogue", "Ben Dialogue" }, VisibleBubbles());
    }

    [Fact]
    public void DepartureConcealsTheBubblesInHalfTheFadeTime()
    {
        // After departure, the bubbles must be hidden within 0.3 s and each bubble's appearance
        // object switched off.
        Find<Location>("Square").OnPlayerDeparted();
        Engine.Run(0.3f);
        Assert.Empty(VisibleBubbles());
        Assert.False(Find<DialogueDisplay>("Well Dialogue").appearance.gameObject.activeSelf);
    }

    [Fact]
    public void AFollowerOfThePlayersCharacterMovesOnceTheCameraStopsAndIsShownThere()
    {
        Character ava = Person("ava"), ben = Person("ben");
        Location square = Find<Location>("Square"), tower = Find<Location>("Tower");
        // Ava already stands at Square, and moving her there still leaves her among its occupants.
        ava.MoveTo(square);
        Assert.Contains(ava, square.occupants);

        ben.Follow(ava);
        // The teleport changes ava's location at once, while ben stays at Well until one second
        // has passed. Then he is at Tower and the camera rests there.
        ava.TeleportTo(tower);
        Assert.Same(tower, ava.location);
        Assert.Equal("Well", ben.location.name);
        Engine.Run(1);
        Assert.Same(tower, ben.location);
        Assert.True(scene.cameraRig.mainCam.transform.position == tower.transform.position);
        // Ben's bubble sits 1.4 above the tower's centre and 5 out from it on the ground plane.
        Vector3 offset = ben.dialogues[0].transform.position - tower.transform.position;
        Assert.Equal(1.4f, offset.y, 3);
        Assert.Equal(5, new Vector2(offset.x, offset.z).magnitude, 3);
        Assert.Contains("Ben Dialogue", VisibleBubbles());

        // Moving ben away from the player's location hides his bubble within 0.3 s.
        ben.MoveTo(Find<Location>("Well"));
        Engine.Run(0.3f);
        Assert.DoesNotContain("Ben Dialogue", VisibleBubbles());
    }

    [Fact]
    public void TappingABubbleFocusesItAndEachTapShowsTheNextLine()
    {
        DialogueDisplay well = Find<DialogueDisplay>("Well Dialogue");
        DialogueDisplay tower = Find<DialogueDisplay>("Tower Dialogue");
        Assert.False(tower.dirArrow.gameObject.activeSelf);
        // Tapping the well bubble focuses it, advances it to its second line, and shows the
        // direction arrow on the unfocused tower bubble. The first tap at 5,5 leaves focus on the
        // well.
        TapBubble("Well Dialogue");
        Assert.Same(well, scene.cameraRig.focusedDisplay);
        Assert.Equal("Its rope hangs down into the dark.", well.label.text);
        Assert.True(tower.dirArrow.gameObject.activeSelf);
        Command("tap 5 5");
        Assert.Same(well, scene.cameraRig.focusedDisplay);

        TapBubble("Well Dialogue");
        Assert.Equal("Something might live down there.", well.label.text);
        TapBubble("Well Dialogue");
        Assert.Equal("A cold breath rises from below.", well.label.text);
        // After the third line the dialogue is no longer engaged, so this time the tap at 5,5
        // clears focus and brings the camera back to the rig.
        Assert.False(well.dialogue.engaged);
        Command("tap 5 5");
        Assert.Null(scene.cameraRig.focusedDisplay);
        Assert.True(scene.cameraRig.mainCam.transform.position == scene.cameraRig.transform.position);
    }

    [Fact]
    public void ThoughtsArePickedAtRandomFromTheStorysChoices()
    {
        // As ben, the first tap on the square bubble offers two thought candidates. The next tap
        // shows one of them, matching curThought, and a third tap shows one of two follow-up
        // lines.
        Command("call Player SwitchCharacter ben");
        TapBubble("Square Dialogue");
        Dialogue square = Find<Dialogue>("Square Dialogue");
        Assert.Equal(2, square.thoughtCandidates.Count);
        TapBubble("Square Dialogue");
        Assert.Contains(square.display.label.text, new[] { "Coins glint under the water.", "The pigeons watch you closely." });
        Assert.Equal(square.curThought.text, square.display.label.text);
        TapBubble("Square Dialogue");
        Assert.Contains(square.display.label.text, new[] { "Someone made a great many wishes here.", "They expect bread." });
    }

    [Fact]
    public void TheStoryVariableInvisibleHidesTheBubble()
    {
        // Two taps reach the point where the story sets invisible. The bubble stays shown while
        // focused, goes once the tap at 5,5 unfocuses it, and stays hidden after a character
        // switch.
        TapBubble("Tower Dialogue");
        TapBubble("Tower Dialogue");
        Assert.True(Find<Dialogue>("Tower Dialogue").variables.runtimeInstance.GetBool("invisible"));
        Assert.Contains("Tower Dialogue", VisibleBubbles());
        Command("tap 5 5");
        Assert.Equal(new[] { "Well Dialogue" }, VisibleBubbles());
        Command("call Player SwitchCharacter ben");
        Assert.DoesNotContain("Tower Dialogue", VisibleBubbles());
    }

    [Fact]
    public void DragOrUpAndDownKeysScrollAFocusedBubble()
    {
        Transform appearance = Find<DialogueDisplay>("Well Dialogue").appearance;
        TapBubble("Well Dialogue");
        // The drag starts at the bubble's own screen point and moves 60 pixels up, which raises
        // the appearance above its rest height. The down key then lowers it again.
        Vector3 screen = scene.cameraRig.mainCam.WorldToScreenPoint(appearance.position);
        Command($"drag {screen.x} {screen.y} {screen.x} {screen.y + 60}");
        float dragged = appearance.localPosition.y;
        Assert.True(dragged > 0.1f);
        Command("key down");
        Assert.True(appearance.localPosition.y < dragged);
    }

    [Fact]
    public void TheBubbleResizesToItsTextAndItsIconsMoveFromWhereTheyStand()
    {
        DialogueDisplay well = Find<DialogueDisplay>("Well Dialogue");
        // The bubble starts at 3 by 0.9. Three lines of text grow it to 3 by 1.15 over the next
        // frames, and the input collider's height follows. farthest tracks the largest icon offset
        // over 120 frames.
        Assert.True(well.background.size == new Vector2(3, 0.9f));
        well.dialogue.currentLine = "A line long enough to wrap over three lines of the bubble's label.";
        well.UpdateDisplay();
        float farthest = 0;
        for (int frame = 0; frame < 120; frame++)
        {
            Engine.Step();
            farthest = Mathf.Max(farthest, Mathf.Abs(well.iconContainer.localPosition.y));
        }
        Assert.True(well.background.size == new Vector2(3, 1.15f));
        Assert.Equal(1.15f, well.inputCollider.size.y, 3);
        // The icons used to start from the container's world height.
        Assert.True(farthest < 0.1f);
    }

    [Fact]
    public void ArrowKeysTurnToTheNearestBubbleThatWayAndConfirmTapsTheCentredOne()
    {
        DialogueDisplay tower = Find<DialogueDisplay>("Tower Dialogue");
        // Left turns the camera to face the tower bubble, with a dot of at least 0.999 against the
        // direction to it. Up leaves the view on the tower, and confirm then focuses that centred
        // bubble.
        Command("key left");
        Vector3 toTower = (tower.transform.position - scene.cameraRig.transform.position).normalized;
        Assert.True(Vector3.Dot(scene.cameraRig.mainCam.transform.forward, toTower) > 0.999f);
        Command("key up");
        Assert.True(Vector3.Dot(scene.cameraRig.mainCam.transform.forward, toTower) > 0.999f);
        Command("key confirm");
        Assert.Same(tower, scene.cameraRig.focusedDisplay);
    }

    [Fact]
    public void TheBackgroundFadesToTheNamedColour()
    {
        Camera camera = scene.cameraRig.mainCam;
        // Under NIGHT, blue lies between 0.16 and 0.46 at 0.5 s and reaches 0.15 after one second.
        // After noon is set, blue is still 0.15 a second later.
        scene.cameraRig.SetBackgroundColor("NIGHT", 1);
        Engine.Run(0.5f);
        Assert.InRange(camera.backgroundColor.b, 0.16f, 0.46f);
        Engine.Run(0.6f);
        Assert.Equal(0.15f, camera.backgroundColor.b, 3);
        scene.cameraRig.SetBackgroundColor("noon", 1);
        Engine.Run(1);
        Assert.Equal(0.15f, camera.backgroundColor.b, 3);
    }
}
