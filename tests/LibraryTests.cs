/*
 * Unit tests for extension helpers on lists, type arrays, components and NativeList. They run
 * without a scene, and one starts the engine because destruction needs it. Named makes Tag assets
 * whose names are what the data-matching helpers compare.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    static Tag Named(string name)
    {
        var tag = ScriptableObject.CreateInstance<Tag>();
        tag.name = name;
        return tag;
    }

    [Fact]
    public void ListHelpersSwapShuffleCopyAndFormat()
    {
        var items = Enumerable.Range(0, 10).ToList();
        // Shuffle with seed 1 returns a new list in a different order and leaves items as it was.
        // Sorting the result gives the original back.
        List<int> shuffled = items.Shuffle(new System.Random(1));
        Assert.Equal(Enumerable.Range(0, 10), items);
        Assert.NotEqual(items, shuffled);
        Assert.Equal(items, shuffled.OrderBy(i => i));
        items.Swap(0, 9);
        Assert.Equal((9, 0), (items[0], items.Last()));
        var tags = new List<Tag> { Named("a"), Named("b") };
        // CreateInstances returns new objects, none of them the originals. Format ends each name
        // with a comma and a space, and FormatAsString ends each item with a newline.
        List<Tag> copies = tags.CreateInstances();
        Assert.Equal(2, copies.Except(tags).Count());
        Assert.Equal("a, b, ", tags.Format());
        Assert.Equal("1\nx\n", new object[] { 1, "x" }.FormatAsString());
    }

    [Fact]
    public void RandomSelectionPicksDistinctItemsUpToTheListSize()
    {
        var items = new List<int> { 1, 2, 3, 4, 5 };
        // Five of five used to give only three picks.
        Assert.Equal(items, items.RandomSelection(5).OrderBy(i => i));
        // Asking for more items than the list holds returns each item once. Two picks are always
        // distinct.
        Assert.Equal(items, items.RandomSelection(9).OrderBy(i => i));
        Assert.Equal(2, items.RandomSelection(2).Distinct().Count());
    }

    [Fact]
    public void ValidateDropsRealNullsAndDestroyedObjects()
    {
        // Destroy takes effect at the end of the frame, so the engine plays and steps once before
        // gone counts as destroyed. Validate returns only live items, leaves the source list's
        // three entries in place, and gives an empty result for a null list.
        Engine.Play();
        Tag kept = Named("kept"), gone = Named("gone");
        Object.Destroy(gone);
        Engine.Step();
        // A real null element used to throw.
        var list = new List<Tag> { null, kept, gone };
        Assert.Same(kept, Assert.Single(list.Validate()));
        Assert.Equal(3, list.Count);
        Assert.Empty(((List<Tag>)null).Validate());
    }

    [Fact]
    public void ContainsTypeMatchesExactTypesOnly()
    {
        // Transform derives from Component yet is not matched, because only identical types count.
        var types = new[] { typeof(Component) };
        Assert.True(types.ContainsType(typeof(Component)));
        Assert.False(types.ContainsType(typeof(Transform)));
    }

    [Fact]
    public void DataListsMatchByNameAndSkipNulls()
    {
        // Matching goes by name, so a fresh Tag named y matches. The null at 0 is skipped, and
        // index 2 is the first y.
        var list = new List<Tag> { null, Named("x"), Named("y"), Named("y") };
        Assert.True(list.ContainsData(Named("y")));
        Assert.Equal(2, list.IndexOfData(Named("y")));
        Assert.False(list.ContainsData(Named("z")));
        Assert.Equal(-1, list.IndexOfData(Named("z")));
    }

    [Fact]
    public void SortedComponentsComeInTypeNameOrder()
    {
        // Both helpers order by type name. GetComponentsSorted covers only the parent, its
        // Transform included. The Behaviour variant over children adds the child's AudioListener
        // and drops BoxCollider and Transform, which are not Behaviours.
        GameObject parent = Engine.CreatePrefab("Parent");
        parent.AddComponent<Camera>();
        parent.AddComponent<BoxCollider>();
        parent.AddComponent<Animator>();
        new GameObject("Child", typeof(AudioListener)).transform.SetParent(parent.transform);
        Assert.Equal(new[] { "Animator", "BoxCollider", "Camera", "Transform" },
            parent.transform.GetComponentsSorted<Component>().Select(c => c.GetType().Name));
        Assert.Equal(new[] { "Animator", "AudioListener", "Camera" },
            parent.transform.GetComponentsInChildrenSorted<Behaviour>().Select(c => c.GetType().Name));
    }

    [Fact]
    public void NativeListRemoveTakesOnlyTheFirstEqualElement()
    {
        var list = new NativeList<int>(Allocator.Temp);
        list.Add(1);
        list.Add(2);
        list.Add(1);
        // Removing 1 from [1, 2, 1] leaves [2, 1] in order. Removing a missing value returns false
        // and changes nothing.
        Assert.True(list.Remove(1));
        Assert.False(list.Remove(5));
        Assert.Equal((2, 2, 1), (list.Length, list[0], list[1]));
    }
}
