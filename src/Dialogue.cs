using System;
using System.Collections.Generic;
using Ink.Runtime;
using UnityEngine;

/// <summary>
/// Runs an ink story and feeds its lines and thoughts to its display bubble.
/// </summary>
// Reads its story before the other scripts of a section wake, since a SaveGroup restores the player's
// location as soon as it is enabled, and the location's arrival reveals dialogues.
[DefaultExecutionOrder(-1)]
public class Dialogue : MonoBehaviour
{
    public TextAsset inkFile;
    public DialogueDisplay display;
    public Blackboard variables;

    [NonSerialized]
    public Story story;
    [NonSerialized]
    public bool engaged;
    [NonSerialized]
    public string currentLine = "";
    [NonSerialized]
    public List<Choice> thoughtCandidates = new();
    [NonSerialized]
    public Choice curThought;

    void Awake()
    {
        story = new Story(inkFile.text);
        foreach (string variable in story.variablesState) {
            OnVariableChanged(variable, story.variablesState[variable]);
            story.ObserveVariable(variable, OnVariableChanged);
        }
    }

    /// <summary>
    /// Bool variables are mirrored into the blackboard, so a line that sets `invisible` hides the bubble.
    /// </summary>
    void OnVariableChanged(string variable, object value)
    {
        if (value is bool state) {
            variables.SetBool(variable, state);
        }
    }

    /// <summary>
    /// Whether the player's character stands at this dialogue's location: the Location it belongs to, or
    /// else that of its Character.
    /// </summary>
    public bool isCurrentLocation
    {
        get
        {
            Location location = GetComponentInParent<Location>();
            if (!location && GetComponentInParent<Character>() is { } character) {
                location = character.location;
            }

            return location && Player.current && Player.current.character && Player.current.character.location == location;
        }
    }

    public void Focus()
    {
        engaged = true;
        CameraRig.current.FocusOnDialogue(display);
    }

    /// <summary>
    /// Shows the story's next line and offers its choices as thoughts; the dialogue stays engaged while
    /// the story has more to show.
    /// </summary>
    public void ContinueStory()
    {
        curThought = null;
        if (story.canContinue) {
            currentLine = story.Continue().Trim();
        }

        thoughtCandidates = story.currentChoices;
        engaged &= story.canContinue || thoughtCandidates.Count > 0;
        display.UpdateDisplay();
    }

    /// <summary>
    /// A random thought is chosen in the story and shown; the next ContinueStory goes on past it.
    /// </summary>
    public void PickRandomChoice()
    {
        curThought = thoughtCandidates[UnityEngine.Random.Range(0, thoughtCandidates.Count)];
        story.ChooseChoiceIndex(curThought.index);
        currentLine = curThought.text;
        thoughtCandidates = story.currentChoices;
        display.UpdateDisplay();
    }

    /// <summary>
    /// The story from its start, showing its first line.
    /// </summary>
    public void ResetToDescription()
    {
        story.ResetState();
        ContinueStory();
    }

    public void OnUnfocused()
    {
        engaged = false;
    }

    public void Activate(bool state = true)
    {
        if (state) {
            display.TryReveal();
        }
        else {
            display.TryConceal();
        }
    }

    public void Deactivate(bool evenIfEngaged = false)
    {
        display.TryConceal(evenIfEngaged);
    }
}
