using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spot that characters stand at. From it the player's character sees the dialogues of the linked
/// locations and of the characters standing with it.
/// </summary>
// Registers before the other scripts of a section wake, since a SaveGroup restores its characters as soon
// as it is enabled, and they find their location by position.
[DefaultExecutionOrder(-1)]
public class Location : MonoBehaviour
{
    /// <summary>
    /// Registry keyed by position, so a character finds the location it stands at.
    /// </summary>
    public static Dictionary<Vector3, Location> list = new();

    public List<Location> linkedLocations = new();
    public Dialogue dialogue;
    public Transform forceLookDir;
    public Event playerInitLocDependency;
    public Event playerCharInitDependency;

    [NonSerialized]
    public List<Character> occupants = new();

    void OnEnable()
    {
        list[transform.position] = this;
        playerCharInitDependency.AddPersistentObserver(OnPlayerCharInit);
    }

    void OnDisable()
    {
        list.Remove(transform.position);
        playerCharInitDependency.RemovePersistentObserver(OnPlayerCharInit);
    }

    /// <summary>
    /// The player's character was chosen after it took its place here, so the player arrives here now.
    /// </summary>
    void OnPlayerCharInit()
    {
        if (occupants.Contains(Player.current.character)) {
            playerInitLocDependency.Raise();
        }
    }

    public void AddOccupant(Character character)
    {
        occupants.Add(character);

        if (Player.current && Player.current.character == character) {
            OnPlayerArrived();
            playerInitLocDependency.Raise();
        } else if (Player.current && occupants.Contains(Player.current.character)) {
            character.ActivateDialogues(true);
        }
    }

    public void RemoveOccupant(Character character)
    {
        occupants.Remove(character);

        if (Player.current && Player.current.character == character) {
            OnPlayerDeparted();
        } else if (Player.current && occupants.Contains(Player.current.character)) {
            character.ActivateDialogues(false);
        }
    }

    public void OnPlayerArrived()
    {
        ActivateDialogues(true);
    }

    public void OnPlayerDeparted()
    {
        ActivateDialogues(false);
    }

    /// <summary>
    /// The dialogues the player sees from here: those of the linked locations and of the occupants.
    /// </summary>
    void ActivateDialogues(bool state)
    {
        foreach (Location linked in linkedLocations) {
            if (linked.dialogue) {
                linked.dialogue.Activate(state);
            }
        }

        foreach (Character occupant in occupants) {
            occupant.ActivateDialogues(state);
        }
    }
}
