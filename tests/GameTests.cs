using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests : SceneTest
{
    [Fact]
    public void BootStreamsTheGameInAndShowsTheBubblesSeenFromThePlayersLocation()
    {
        Assert.False(scene.gameProxy.loading);
        Assert.NotNull(scene.gameProxy.target);
        Assert.Equal("Game", scene.gameProxy.target.name);
        Assert.Equal("ava", Player.current.character.identifier);
        Assert.Equal("Square", Player.current.character.location.name);
        Assert.Equal(new[] { "Well Dialogue", "Tower Dialogue" }, VisibleBubbles());
        Assert.Equal("An old well at the edge of the square.", Find<DialogueDisplay>("Well Dialogue").label.text);
    }
}
