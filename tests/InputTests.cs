/*
 * Checks that pointer input reaches the right scene object: taps, drags, two-finger scrolls and
 * named keys become calls on components that implement the pointer interfaces. Receiver logs each
 * call as a short string. Target places a 4 by 4 box straight ahead at a given distance, and the
 * tests aim at 960, 540 to hit it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class InputTests : SceneTest
{
    /// <summary>Records the pointer calls it takes.</summary>
    public class Receiver : MonoBehaviour, IPointerDown, IPointerUp, IPointerTap, IDrag, IScroll
    {
        /// <summary>
        /// calls keeps arrival order, so tests can compare whole sequences. dragStartDeltas holds
        /// the viewport delta seen at each drag start.
        /// </summary>
        public readonly List<string> calls = new();
        public readonly List<Vector2> dragStartDeltas = new();
        public void OnPointerDown(PointerData data) => calls.Add("down");
        public void OnPointerUp(PointerData data) => calls.Add("up");
        public void OnPointerTap(PointerData data) => calls.Add("tap");
        public void OnDragStart(DragData data)
        {
            calls.Add("drag start");
            dragStartDeltas.Add(data.viewportDelta);
        }
        public void OnDrag(DragData data) => calls.Add("drag");
        public void OnDragEnd(PointerData data) => calls.Add("drag end");
        public void OnScroll(float amount) => calls.Add($"scroll {amount}");
        public void OnFinishedScrolling() => calls.Add("scroll end");
    }

    /// <summary>
    /// enabled toggles only the Receiver; the collider stays. That lets the first test check that a
    /// nearer collider with a disabled receiver is passed over in favour of the next one.
    /// </summary>
    Receiver Target(string name, float distance, bool enabled = true)
    {
        GameObject target = GameScene.Child(scene.root, name, new Vector3(0, 0, distance));
        GameScene.Add<BoxCollider>(target, box => box.size = new Vector3(4, 4, 0.2f));
        return GameScene.Add<Receiver>(target, receiver => receiver.enabled = enabled);
    }

    [Fact]
    public void PointerCallsGoToTheNearestEnabledReceiverUnderThePointer()
    {
        Receiver disabled = Target("Disabled", 3, false), near = Target("Near", 5), far = Target("Far", 8);
        Command("tap 960 540");
        Assert.Equal(new[] { "down", "up", "tap" }, near.calls);
        Assert.Empty(far.calls);
        Assert.Empty(disabled.calls);

        near.calls.Clear();
        // A drag produces many drag calls. Distinct collapses the repeats, so the order of first
        // appearance is what gets compared.
        Command("drag 960 540 960 600");
        Assert.Equal(new[] { "down", "drag start", "drag", "drag end", "up" }, near.calls.Distinct());
        Command("scroll 960 540 2");
        // Scrolling by 2 ends with the amount and then a finish call, so only the last two entries
        // are checked.
        Assert.Equal(new[] { "scroll 2", "scroll end" }, near.calls.GetRange(near.calls.Count - 2, 2));
    }

    [Fact]
    public void ANewDragStartsWithNoDeltaFromTheDragBefore()
    {
        Receiver near = Target("Near", 5);
        Command("drag 960 540 960 700");
        // The second drag starts away from where the first ended, yet its start delta must still
        // be zero.
        Command("drag 900 500 900 560");
        Assert.Equal(2, near.dragStartDeltas.Count);
        Assert.True(near.dragStartDeltas[1] == Vector2.zero);
    }

    [Fact]
    public void TwoFingersScrollTheReceiverBetweenThem()
    {
        Receiver near = Target("Near", 5);
        // A second touch is held at 1020,540 while the drag runs, so the receiver gets down, one
        // scroll, scroll end and up, with no drag calls at all.
        var touchscreen = new Touchscreen();
        touchscreen.MakeCurrent();
        touchscreen.touches[0].startPosition.value = new Vector2(900, 540);
        touchscreen.touches[1].startPosition.value = new Vector2(1020, 540);
        touchscreen.touches[1].press.value = 1;
        Command("drag 960 540 960 560");
        touchscreen.touches[1].press.value = 0;
        Assert.Equal(new[] { "down", "scroll 14400", "scroll end", "up" }, near.calls);
    }

    [Fact]
    public void ANamedActionBecomesDownUpAndTapOnEveryTarget()
    {
        Receiver first = Target("First", 5), second = Target("Second", 8);
        GameObject translator = GameScene.Child(scene.root, "Translator");
        translator.SetActive(false);
        // The translator is set up while inactive. Confirm then sends down, up and tap to both
        // targets, not just the nearer one.
        GameScene.Add<TranslateInputToPointer>(translator, translate =>
        {
            translate.inputPath = "keyboard/confirm";
            translate.targets = new List<GameObject> { first.gameObject, second.gameObject };
        });
        translator.SetActive(true);
        Command("key confirm");
        Assert.Equal(new[] { "down", "up", "tap" }, first.calls);
        Assert.Equal(new[] { "down", "up", "tap" }, second.calls);
    }

    [Fact]
    public void EventOnPointerTapRaisesItsEvent()
    {
        GameObject button = GameScene.Child(scene.root, "Button", new Vector3(0, 0, 5));
        GameScene.Add<BoxCollider>(button);
        var tapped = ScriptableObject.CreateInstance<Event>();
        GameScene.Add<EventOnPointerTap>(button, handler => handler.onPointerTapEvt = tapped);
        Command("tap 960 540");
        // Raising an event leaves it clamped, so clamped shows that the tap reached the handler.
        Assert.True(tapped.clamped);
    }
}
