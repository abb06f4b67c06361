/*
 * Holds the static current player and the character it controls, and saves that character's
 * identifier as JSON. A fresh start uses defaultCharIdOverride when it is set, or else
 * defaultCharId. Init then publishes current and raises playerInitDependency, which characters
 * observe to take control. Load switches to the saved id before Init. SwitchCharacter queues
 * camera and arrival or departure callbacks on init events, then saves.
 */
using System;
using UnityEngine;

public class Player : MonoBehaviour, ISaveable
{
    public static Player current;

    public Event playerInitDependency;
    public Event playerInitLocDependency;
    public Event cameraRigInitDependency;

    public Character character;

    public string defaultCharId;

    public string defaultCharIdOverride;

    [NonSerialized]
    public string characterId;

    public ActionQueue actionQueue;

    public class SaveData
    {
        public string currentCharID;
    }
    
    void Start()
    {
        if (!loading) {
            if (playerInitDependency.clamped) { return; }

            characterId = string.IsNullOrEmpty(defaultCharIdOverride) ? defaultCharId : defaultCharIdOverride;
            Init();
        }
    }

    void Init()
    {
        current = this;

        playerInitDependency.Raise();
    }

    public void SwitchCharacter(string identifier)
    {
        Debug.Log("Player switching to char identifier " + identifier);
        
        // The id is stored even when no character is registered yet, so the matching Character can
        // take control later through its init callback.
        characterId = identifier;
        Character.list.TryGetValue(identifier, out Character newCharacter);
        if (newCharacter == null) {
            return;
        }

        SwitchCharacter(newCharacter);
    }

    public void SwitchCharacter(Character newCharacter)
    {
        if (newCharacter == character) { return; }

        // Read before character is replaced, so the departure callback targets the location that
        // was left.
        Location originalLoc = null;
        if (character && character.location) {
            originalLoc = character.location;
        }

        characterId = newCharacter.identifier;
        character = newCharacter;

        // OnCharacterChanged is added to playerInitLocDependency only from within a
        // cameraRigInitDependency callback, so it depends on both events.
        cameraRigInitDependency.AddTemporaryObserver(() => {
            playerInitLocDependency.AddTemporaryObserver(() => {
                CameraRig.current.OnCharacterChanged();
            });
        });

        playerInitLocDependency.AddTemporaryObserver(() => {
            if (originalLoc) {
                originalLoc.OnPlayerDeparted();
            }

            if (character.location) {
                character.location.OnPlayerArrived();
            }
        });

        ((ISaveable)this).SaveToDisk();
    }

    public string SaveToJson()
    {
        SaveData data = new()
        {
            currentCharID = characterId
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
        
        SwitchCharacter(data.currentCharID);

        loading = false;
        
        Init();
    }

    public string path { get; set; }
}
