/*
 * Registers each character in a static lookup by identifier, tracks which Location it occupies,
 * moves it between locations, and saves its position and followed character as JSON. Init runs
 * from Start on a fresh start, or from Load after the saved position is restored. It registers a
 * player-init callback that gives control to this character when the ids match, then occupies the
 * Location at its position. MoveTo changes occupancy, places child dialogues, raises
 * onLocationChanged and saves. Follow subscribes to another character's onLocationChanged. Preload
 * must set loading before Start, so that Start skips Init and Load runs it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour, ISaveable
{
    /// <summary>
    /// Key used in list and compared with Player.current.characterId to decide which character the
    /// player controls.
    /// </summary>
    public string identifier;

    public float height = 1.4f;

    public Blackboard variables;

    public Event playerInitDependency;
    public Event playerCharInitDependency;
    public Event cameraRigInitDependency;

    /// <summary>
    /// Invoked near the end of MoveTo with the new location; Follow hooks followers onto it.
    /// </summary>
    public Action<Location> onLocationChanged;

    /// <summary>
    /// Null until Init finds a Location at this position or MoveTo assigns one.
    /// </summary>
    public Location location;

    [NonSerialized]
    public Dialogue[] dialogues = Array.Empty<Dialogue>();

    /// <summary>
    /// Static registry by identifier; TryAdd never overwrites, so the first character registered
    /// under an id keeps it. InitStatics empties it when play starts, even without a domain reload.
    /// </summary>
    public static Dictionary<string, Character> list = new();

    [NonSerialized]
    public Character followingCharacter;

    /// <summary>
    /// Horizontal distance from the new location at which each dialogue is placed.
    /// </summary>
    const float followDist = 5f;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void InitStatics()
    {
        list = new Dictionary<string, Character>();
    }

    void OnEnable ()
    {
        // Uses the default GetComponentsInChildren, so dialogues on inactive children are not
        // collected.
        dialogues = GetComponentsInChildren<Dialogue>();

        if (!string.IsNullOrEmpty(identifier)) {
            list.TryAdd(identifier, this);
        }
    }

    void Start()
    {
        // During a load Init is deferred to Load, so the Location lookup uses the restored
        // position and not the scene position.
        if (!loading) {
            Init();
        }
    }

    void Init()
    {
        list.TryAdd(identifier, this);

        playerInitDependency.AddTemporaryObserver(() => {
            // Every character adds this callback, but only the one whose identifier matches the
            // player's chosen id takes control and raises playerCharInitDependency.
            if (Player.current.characterId != identifier) { return; }

            Player.current.SwitchCharacter(this);

            playerCharInitDependency.Raise();
        });

        // if not currently, try find
        if (!location && Location.list.TryGetValue(transform.position, out location)) {
            // Location.list is keyed by exact position, so the character must stand exactly on a
            // location to be found.
            location.AddOccupant(this);
        }
    }

    void OnDisable ()
    {
        // Removes only its own entry, so disabling a duplicate does not unregister the character
        // that owns the id.
        if (!string.IsNullOrEmpty(identifier) && list.GetValueOrDefault(identifier) == this) {
            list.Remove(identifier);
        }

        if (followingCharacter) {
            followingCharacter.onLocationChanged -= OnFollowingCharacterLocChanged;
        }
    }

    public void Follow(Character characterToFollow)
    {
        characterToFollow.onLocationChanged += OnFollowingCharacterLocChanged;

        followingCharacter = characterToFollow;
    }

    void OnFollowingCharacterLocChanged(Location newLoc)
    {
        // When following the player's character, the move waits until the camera stops moving;
        // otherwise it happens at once.
        if (Player.current.character == followingCharacter) {
            CameraRig.current.onCameraStoppedMoving.AddTemporaryObserver(() => MoveTo(newLoc));
        }
        else {
            MoveTo(newLoc);
        }
    }

    public void ActivateDialogues(bool state)
    {
        foreach (Dialogue dialogue in dialogues) {
            dialogue.Activate(state);
        }
    }

    public void MoveTo(Location newLocation)
    {
        Vector3 oldPosition = transform.position;
        Vector3 newPos = newLocation.transform.position;
        // Moving to the spot it already occupies does nothing: no event is raised and nothing saved.
        if (newPos == transform.position) { return; }

        if (location) {
            location.RemoveOccupant(this);
        }

        transform.position = newPos;
        
        if (Player.current && Player.current.character == this) {
            cameraRigInitDependency.AddTemporaryObserver(() => {
                CameraRig.current.RecenterOnLocation(newLocation);
            });
        }

        newLocation.AddOccupant(this);

        location = newLocation;

        if (oldPosition != newLocation.transform.position) {
            foreach (Dialogue dialogue in dialogues) {
                // The random offset only sets which way the movement direction is flipped. Moving
                // from (0,0,0) to (10,0,0) gives direction (1,0,0); a negative offset x flips it,
                // so the dialogue lands at (5,1.4,0) or (15,1.4,0).
                Vector2 dialogueVec = UnityEngine.Random.insideUnitCircle;
                Vector3 dialogueOffset = new Vector3(dialogueVec.x, 0, -Mathf.Abs(dialogueVec.y));
                Vector3 dialogueDir = Vector3.Normalize(newLocation.transform.position - oldPosition);
                float dot = Vector3.Dot(dialogueOffset, dialogueDir);
                if (dot < 0) {
                    dialogueDir = -dialogueDir;
                }
                // The dialogue sits height above the location, e.g. a location at y 2 gives 2 + 1.4 = 3.4.
                dialogueDir.y = 0;
                dialogue.transform.position = newLocation.transform.position + dialogueDir * followDist + Vector3.up * height;
            }
        }

        // Followers react here and run their own MoveTo before this character saves.
        onLocationChanged?.Invoke(newLocation);
        
        ((ISaveable)this).SaveToDisk();
    }

    public void TeleportTo(Location newLocation)
    {
        MoveTo(newLocation);
        CameraRig.current.Unfocus();
    }

    /// <summary>
    /// followingCharId is empty when not following; Load treats empty as no one to follow.
    /// </summary>
    private class SaveData
    {
        public Vector3 position;
        public string followingCharId;
    }

    public string SaveToJson()
    {
        SaveData data = new()
        {
            position = transform.position,
            followingCharId = followingCharacter ? followingCharacter.identifier : ""
        };

        return JsonUtility.ToJson(data);
    }

    public void Preload()
    {
        loading = true;
    }
    
    public bool loading { get; set; }

    public void Load(string json)
    {
        SaveData data = JsonUtility.FromJson<SaveData>(json);

        // Set before Init so its Location lookup finds the saved location.
        transform.position = data.position;
        Init();

        if (!string.IsNullOrEmpty(data.followingCharId)) {
            // The followed character may not be registered yet, so the coroutine waits for it.
            StartCoroutine(WaitAndFollowChar(data.followingCharId));
        }

        loading = false;
    }

    IEnumerator WaitAndFollowChar(string id)
    {
        Character characterToFollow;
        // Polls once per frame and never ends if the id is never registered.
        while (!list.TryGetValue(id, out characterToFollow)) {
            yield return null;
        }

        Follow(characterToFollow);

        StartCoroutine(WaitAndJoinFollowingCharacter());
    }

    IEnumerator WaitAndJoinFollowingCharacter()
    {
        // Waits until the followed character occupies a location, then moves this character there.
        while (!followingCharacter.location) {
            yield return null;
        }

        MoveTo(followingCharacter.location);
    }

    public string path { get; set; }
}
