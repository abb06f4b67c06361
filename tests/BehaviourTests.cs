/*
 * Checks small scene behaviours one at a time: start and timed events, followers and movers,
 * viewport anchoring, animator flag setters, and asset-based events, shared ints and random
 * sources. Each test adds components under scene.root through Child, advances frames with
 * Engine.Step or seconds with Engine.Run, and then asserts on positions, flags or recorded calls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BehaviourTests : SceneTest
{
    /// <summary>
    /// Creates a named child of the scene root, placed at the origin unless a position is given.
    /// </summary>
    GameObject Child(string name, Vector3 position = default) => GameScene.Child(scene.root, name, position);

    [Fact]
    public void EventOnStartAndEventAfterTimeInvokeTheirEvents()
    {
        int started = 0, timed = 0, skipped = 0;
        GameScene.Add<EventOnStart>(Child("OnStart")).onStart.AddListener(() => started++);
        var timer = GameScene.Add<EventAfterTime>(Child("Timer"));
        var disabled = GameScene.Add<EventAfterTime>(Child("Disabled"));
        timer.onStart.AddListener(() => timed++);
        disabled.onStart.AddListener(() => skipped++);
        // Both timers are set for one second, but the second is disabled before time passes, so
        // its event never fires. At 0.9 s neither timer has fired; by 1.1 s only the enabled one
        // has.
        timer.FireEvent(1);
        disabled.FireEvent(1);
        disabled.enabled = false;
        Engine.Run(0.9f);
        Assert.Equal((1, 0), (started, timed));
        Engine.Run(0.2f);
        Assert.Equal((1, 1, 0), (started, timed, skipped));
    }

    [Fact]
    public void MatchPosFollowsItsTarget()
    {
        Transform target = Child("Target").transform;
        var follower = GameScene.Add<MatchPos>(Child("Follower"), m => m.target = target);
        // The first frame lets the follower start before the target moves. After one more frame
        // its position equals the target's exactly.
        Engine.Step();
        target.position = new Vector3(-4, 0, 5);
        Engine.Step();
        Assert.Equal(target.position, follower.transform.position);
    }

    [Fact]
    public void LerpBetweenPointsGoesForwardBackAndForwardAgain()
    {
        // Three points at x = 0, 2 and 4 on z = 10. The mover covers the whole path, 0 to 4, in
        // one second.
        var points = Enumerable.Range(0, 3).Select(i => Child("P" + i, new Vector3(2 * i, 0, 10)).transform).ToList();
        var mover = GameScene.Add<LerpBetweenPoints>(Child("Mover"), l => (l.points, l.duration, l.easing) = (points, 1, scene.easing));
        Engine.Step();
        // Runs the given time and returns x rounded to a whole number. Traced: after 1 s x is 4,
        // after 2 s it is back at 0, 0.1 s later it is still near 0, and 0.9 s after that it is at
        // 4 again.
        int X(float s)
        {
            Engine.Run(s);
            return (int)System.MathF.Round(mover.transform.position.x);
        }
        // The third leg used to start with a jump to the far end.
        Assert.Equal(new[] { 4, 0, 0, 4 }, new[] { X(1), X(1), X(0.1f), X(0.9f) });
    }

    [Fact]
    public void RandomMovementWandersWithinItsRadiusOnTheXZPlane()
    {
        var start = new Vector3(20, 3, 20);
        int moved = 0;
        // Radius 2, waits of 0.1 to 0.3 s, speed 4. Over 180 frames the walker must keep its start
        // height and stay within 2 units of the start, with 0.001 slack for float error. It must
        // also report at least one move.
        var walker = GameScene.Add<RandomMovementInXZ>(Child("Walker", start), r => (r.radius, r.waitIntervalMin, r.waitIntervalMax, r.speed) = (2, 0.1f, 0.3f, 4));
        walker.onMoved.AddListener(() => moved++);
        for (int i = 0; i < 180; i++)
        {
            Engine.Step();
            Vector3 offset = walker.transform.position - start;
            Assert.Equal(0, offset.y);
            Assert.InRange(new Vector2(offset.x, offset.z).magnitude, 0, 2.001f);
        }
        Assert.True(moved > 0);
    }

    [Fact]
    public void AnchorToViewportPosStaysPutWhenTheScreenDidNotChange()
    {
        // Raising this event tells the anchor the screen size changed while the screen stays the
        // same, so the anchor must recompute the same place.
        var changed = ScriptableObject.CreateInstance<Event>();
        var place = new Vector3(1, 2, 3);
        GameObject anchored = Child("Anchored", place);
        // The fields are set while the object is inactive, so the anchor's activation already sees
        // the event and the viewport point.
        anchored.SetActive(false);
        GameScene.Add<AnchorToViewportPos>(anchored, a => (a.viewportAnchorPos, a.screenSizeChanged) = (new Vector2(0.2f, 0.8f), changed));
        anchored.SetActive(true);
        // It used to jump to its mirror image about the anchor.
        changed.Raise();
        Assert.True(Vector3.Distance(place, anchored.transform.position) < 1e-3f);
    }

    [Fact]
    public void AnimatorBoolsFollowCrosshairsTriggerAndSetAnimParamBool()
    {
        var far = new Vector3(50, 0, 50);
        GameObject target = Child("Target", far);
        Animator animator = GameScene.Add<Animator>(target);
        GameScene.Add<BoxCollider>(target, box => box.isTrigger = true);
        GameScene.Add<CrosshairsTarget>(target, c => c.animator = animator);
        // The probe and the target share a position, so their boxes overlap and one physics step
        // sets In. Moving the probe to twice that distance separates them and clears In.
        Transform probe = GameScene.Add<BoxCollider>(Child("Probe", far)).transform;
        Engine.Step();
        Assert.True(animator.GetBool("In"));
        probe.position = far * 2;
        Engine.Step();
        Assert.False(animator.GetBool("In"));
        // SetAnimParamBool writes straight to the animator, so each Set is read back in the same
        // frame with no Step.
        var setter = GameScene.Add<SetAnimParamBool>(target, s => (s.key, s.animator) = ("Open", animator));
        setter.Set(true);
        Assert.True(animator.GetBool("Open"));
        setter.Set(false);
        Assert.False(animator.GetBool("Open"));
    }

    [Fact]
    public void SharedAssetsForwardTheFirstMatchRaiseOnChangeAndKeepOneRng()
    {
        var raised = new List<string>();
        // Builds an entry named hit whose event records label when raised, so the log shows which
        // entry Forward picked.
        EventByName Hit(string label)
        {
            var evt = ScriptableObject.CreateInstance<Event>();
            evt.AddPersistentObserver(() => raised.Add(label));
            return new EventByName { name = "hit", evt = evt };
        }
        var forward = GameScene.Add<ForwardAnimEvent>(Child("Forward"), f => f.events = new() { Hit("first"), Hit("second") });
        forward.Forward("miss");
        // Both entries are named hit, but only the first is raised. A name with no entry raises
        // nothing.
        forward.Forward("hit");
        Assert.Equal(new[] { "first" }, raised);
        var values = new List<int>();
        var changed = ScriptableObject.CreateInstance<IntEvent>();
        changed.AddPersistentObserver(values.Add);
        var shared = GameScene.Add<SharedInt>(Child("Shared"), s => s.onValueChanged = changed);
        // Setting the same value twice raises the change event once, so 4, 4, 0 gives two events.
        shared.value = 4;
        shared.value = 4;
        shared.value = 0;
        Assert.Equal(new[] { 4, 0 }, values);
        // A SharedInt with no change event assigned must still accept a value without throwing.
        GameScene.Add<SharedInt>(Child("Unwired")).value = 2;
        var random = ScriptableObject.CreateInstance<SharedRandom>();
        // Reading rng twice must give the same instance.
        Assert.Same(random.rng, random.rng);
    }
}
