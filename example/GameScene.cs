/*
 * Assembles the whole scene in code under a root that stays inactive while Child and Add create
 * objects, with each component's fields filled in by Add's setup callback. Event assets come first
 * because nearly every component holds them, and their unclamp lists tie the dependency and
 * camera-movement events together. The audio, game and menu prefabs are put in the Addressables
 * catalog under the keys that the AssetReferences and the two SaveGroupProxy objects use. All of
 * this happens before Build activates the root and LoadBootstrap's Start asks each proxy to load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// The game's scene, built from the real classes and wired as a designer wires them in the inspector: the
/// persistent objects, and two sections in the Addressables catalog, each streamed in by its own proxy.
/// </summary>
public sealed class GameScene
{
    /// <summary>
    /// Program reaches the scene through these references, such as root, cameraRig and its camera.
    /// BuildScene sets all of them.
    /// </summary>
    public GameObject root;
    public CameraRig cameraRig;
    public Environment environment;
    public SaveGroupProxy gameProxy, menuProxy;
    public SharedTag gameTag, menuTag;
    public Image hud;
    /// <summary>
    /// When unclamp is raised, it sets playerInit, playerInitLoc and playerCharInit back to
    /// unclamped.
    /// </summary>
    public Event cameraRigInit, playerInit, playerInitLoc, playerCharInit, unclamp;
    public Event cameraMoved, cameraStartedMoving, cameraStoppedMoving, gameIn, gameOut, menuIn, menuOut;
    public DialogueDisplayEvent focused, unfocused;
    public SharedAnimCurve easing;
    public AudioMixer mixer;

    /// <summary>
    /// Position defaults to the zero vector, which places the child at its parent's origin.
    /// </summary>
    public static GameObject Child(GameObject parent, string name, Vector3 position = default)
    {
        var gameObject = new GameObject(name);
        // With worldPositionStays false the local values are kept, so the localPosition set next
        // is relative to the parent. For example, Well sits at (6,0,12) under Game.
        gameObject.transform.SetParent(parent.transform, false);
        gameObject.transform.localPosition = position;
        return gameObject;
    }

    /// <summary>
    /// Under the inactive root, AddComponent does not wake the component, so setup fills its fields
    /// before Awake runs.
    /// </summary>
    public static T Add<T>(GameObject gameObject, Action<T> setup = null) where T : Component
    {
        T component = gameObject.AddComponent<T>();
        setup?.Invoke(component);
        return component;
    }

    /// <summary>
    /// Creates an in-memory ScriptableObject of type T and gives it a name, with no asset file
    /// behind it.
    /// </summary>
    static T Asset<T>(string name) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    /// <summary>
    /// Raising the new event sets every event in unclamps back to unclamped. For example, raising
    /// onCameraStartedMoving unclamps onCameraStoppedMoving, so a temporary observer of stopping
    /// waits for the next stop instead of running at once.
    /// </summary>
    static Event Evt(string name, params Event[] unclamps)
    {
        Event evt = Asset<Event>(name);
        evt.unclamps.AddRange(unclamps);
        return evt;
    }

    /// <summary>Builds the scene, inactive until every reference is set, then wakes it as a scene load does.</summary>
    public static GameScene Build()
    {
        var scene = new GameScene();
        scene.BuildScene();
        // Activating the root last wakes every component under it at once, with all references
        // already wired.
        scene.root.SetActive(true);
        return scene;
    }

    void BuildScene()
    {
        root = new GameObject("Scene");
        // Nothing under the root wakes while the rest of BuildScene is still wiring.
        root.SetActive(false);
        cameraRigInit = Evt("cameraRigInitDependency");
        playerInit = Evt("playerInitDependency");
        playerInitLoc = Evt("playerInitLocDependency");
        playerCharInit = Evt("playerCharInitDependency");
        // After unclamp is raised, a temporary observer added to any of these three waits for that
        // event's next Raise.
        unclamp = Evt("unclampInitDependencies", playerInit, playerInitLoc, playerCharInit);
        cameraMoved = Evt("onCameraMoved");
        cameraStoppedMoving = Evt("onCameraStoppedMoving");
        cameraStartedMoving = Evt("onCameraStartedMoving", cameraStoppedMoving);
        (gameIn, gameOut, menuIn, menuOut) = (Evt("gameIn"), Evt("gameOut"), Evt("mainMenuIn"), Evt("mainMenuOut"));
        focused = Asset<DialogueDisplayEvent>("onFocusedDialogueDisplay");
        unfocused = Asset<DialogueDisplayEvent>("onUnfocusedDialogueDisplay");
        // A single ease-in-out curve from (0,0) to (1,1). The fade plane and environment take it
        // directly, and the audio groups take it through easing.curve.
        AnimationCurve ease = AnimationCurve.EaseInOut(0, 0, 1, 1);
        easing = Add<SharedAnimCurve>(Child(root, "Easing"), shared => shared.curve = ease);

        Add<Ticker>(Child(root, "Ticker"));
        // -1 sets every bit of the mask.
        Add<InputRaycaster>(Child(root, "Input"), raycaster => raycaster.mask = -1);
        GameObject rigObject = Child(root, "CameraRig");
        GameObject cameraObject = Child(rigObject, "MainCamera");
        Camera camera = Add<Camera>(cameraObject);
        // The AudioListener is added inside the singleton's setup, so both sit on the camera
        // object and the singleton holds that listener.
        Add<AudioListenerSingleton>(cameraObject, singleton => singleton.listener = Add<AudioListener>(cameraObject));
        cameraRig = Add<CameraRig>(rigObject, rig =>
        {
            (rig.cameraRigInitDependency, rig.playerInitLocDependency) = (cameraRigInit, playerInitLoc);
            (rig.onCameraMoved, rig.onCameraStartedMoving, rig.onCameraStoppedMoving) = (cameraMoved, cameraStartedMoving, cameraStoppedMoving);
            (rig.onFocusedDialogueDisplay, rig.onUnfocusedDialogueDisplay) = (focused, unfocused);
            // All three rig easings point at the same SharedAnimCurve component.
            rig.movementEasing = rig.rotationEasing = rig.backgroundColorEasing = easing;
            rig.mainCam = camera;
            rig.thoughtDisplay = Add<ThoughtDisplay>(Child(rigObject, "Thoughts"));
            rig.movementQueue = Add<ActionQueue>(rigObject);
            // The rig holds background colours under the identifiers day, dusk and night.
            rig.backgroundColors.Add(new CameraRig.ColorID { identifier = "day", color = new Color(0.55f, 0.75f, 0.95f) });
            rig.backgroundColors.Add(new CameraRig.ColorID { identifier = "dusk", color = new Color(0.9f, 0.5f, 0.3f) });
            rig.backgroundColors.Add(new CameraRig.ColorID { identifier = "night", color = new Color(0.05f, 0.05f, 0.15f) });
        });
        GameObject fadeObject = Child(root, "FadePlane");
        // The fade image starts fully transparent, so the scene shows until FadePlane's FadeIn
        // tweens alpha towards 1.
        Image fadeImage = Add<Image>(fadeObject, image => image.color = Color.clear);
        // FadePlane takes the raw curve, not the SharedAnimCurve component.
        Add<FadePlane>(fadeObject, plane => (plane.image, plane.easing) = (fadeImage, ease));
        // The audio groups name the Music and SFX groups by path.
        mixer = new AudioMixer("Master", "Master/Music", "Master/SFX") { name = "Main" };
        environment = Add<Environment>(Child(root, "Environment"), env => (env.mainMixer, env.paramChangeCurve) = (mixer, ease));
        // This SaveGroup sits directly under the root and holds the rig and environment as its
        // saveables.
        Add<SaveGroup>(Child(root, "Saves"), group =>
        {
            group.assetRef = new AssetReference("persistent");
            group.saveables.AddRange(new Component[] { cameraRig, environment });
        });
        gameTag = Add<SharedTag>(Child(root, "GameTag"));
        menuTag = Add<SharedTag>(Child(root, "MenuTag"));
        hud = Add<Image>(Child(root, "HUD"));
        LoadBootstrap bootstrap = Add<LoadBootstrap>(Child(root, "Bootstrap"));
        // These references resolve to the prefabs registered just below under the same keys.
        Add<InvokePersistentAudioGroup>(Child(root, "Ambience"), invoke => invoke.reference = new AssetReference("ambience"));
        Add<InvokeAudioGroup>(Child(root, "Chimes"), invoke => invoke.reference = new AssetReference("chime"));
        // The ambience clip runs 8 seconds, looping, through Music. The chime runs 1 second, once,
        // through SFX.
        Addressables.AddToCatalog("ambience", AudioPrefab("Ambience", "Music", 8, true));
        Addressables.AddToCatalog("chime", AudioPrefab("Chime", "SFX", 1, false));
        // The game and menu sections are built as prefabs here and streamed in later through the
        // proxies.
        Addressables.AddToCatalog("game", BuildGame(bootstrap));
        Addressables.AddToCatalog("menu", BuildMenu());
        gameProxy = Proxy("GameProxy", "game", gameTag, gameIn, gameOut);
        menuProxy = Proxy("MenuProxy", "menu", menuTag, menuIn, menuOut);
        // menuProxy is the only proxy with alwaysLoad set.
        menuProxy.alwaysLoad = true;
    }

    /// <summary>
    /// The identifier and the asset reference share the catalog key, and category tags the proxy as
    /// game or menu.
    /// </summary>
    SaveGroupProxy Proxy(string name, string guid, SharedTag category, Event streamedIn, Event streamedOut) =>
        Add<SaveGroupProxy>(Child(root, name), proxy =>
        {
            (proxy.identifier, proxy.assetRef, proxy.category) = (guid, new AssetReference(guid), category);
            (proxy.activeByDefault, proxy.onFinishedStreamingIn, proxy.onFinishedStreamingOut) = (true, streamedIn, streamedOut);
        });

    /// <summary>An audio group with one silent clip, played through a group of the mixer.</summary>
    GameObject AudioPrefab(string name, string mixerGroup, int seconds, bool loop)
    {
        GameObject prefab = Engine.CreatePrefab(name);
        AudioSource source = Add<AudioSource>(prefab, audio => audio.loop = loop);
        Add<AudioGroup>(prefab, group =>
        {
            (group.source, group.mixerGroupPath, group.fadeEasing) = (source, mixerGroup, easing.curve);
            // AudioClip.Create takes a length in samples, so 8 seconds of mono at 44100 Hz gives
            // 352800 samples.
            group.clips.Add(AudioClip.Create(name, seconds * 44100, 1, 44100, false));
        });
        return prefab;
    }

    /// <summary>
    /// Builds the game section: a SaveGroup saving the player and two characters, three locations
    /// linked to one another, and an exit back to the menu wired to the scene's tags, bootstrap and
    /// HUD image.
    /// </summary>
    GameObject BuildGame(LoadBootstrap bootstrap)
    {
        GameObject game = Engine.CreatePrefab("Game");
        SaveGroup saveGroup = Add<SaveGroup>(game, group => group.assetRef = new AssetReference("game"));
        Player player = Add<Player>(Child(game, "Player"), p =>
        {
            (p.playerInitDependency, p.playerInitLocDependency, p.cameraRigInitDependency) = (playerInit, playerInitLoc, cameraRigInit);
            // This matches the identifier Person derives from "Ava" by lowercasing.
            p.defaultCharId = "ava";
        });
        Location square = Place(game, "Square", Vector3.zero, Vector3.forward, "square.ink");
        // Each look direction is the average of the directions to the two linked locations. From
        // Well at (6,0,12), Square lies at (-6,0,-12) and Tower at (-12,0,0), which average to
        // (-9,0,-6). The same rule gives Tower (9,0,-6) and Square (0,0,12), which is forward.
        Location well = Place(game, "Well", new Vector3(6, 0, 12), new Vector3(-9, 0, -6), "well.ink");
        Location tower = Place(game, "Tower", new Vector3(-6, 0, 12), new Vector3(9, 0, -6), "tower.ink");
        // Links go both ways, so the player standing at any location sees the dialogues of the
        // other two.
        square.linkedLocations.AddRange(new[] { well, tower });
        well.linkedLocations.AddRange(new[] { square, tower });
        tower.linkedLocations.AddRange(new[] { square, well });
        // These positions equal those of Square and Well exactly, which matters because
        // Location.list is keyed by position.
        Character ava = Person(game, "Ava", Vector3.zero);
        Character ben = Person(game, "Ben", well.transform.position);
        // Ben alone gets a dialogue of his own, a bubble above his head.
        MakeDialogue(ben.gameObject, "Ben Dialogue", new Vector3(1.5f, 2.5f, 0), "ben.ink");
        // The saveables are filled in here because the SaveGroup was added before the player and
        // characters existed.
        saveGroup.saveables.AddRange(new Component[] { player, ava, ben });
        Add<FadeAndExitToMenu>(Child(game, "Exit"), exit =>
        {
            (exit.mainMenuTag, exit.gameTag, exit.bootstrap, exit.image) = (menuTag, gameTag, bootstrap, hud);
            (exit.onMainMenuFinishedLoadingIn, exit.onMainMenuFinishedLoadingOut) = (menuIn, menuOut);
        });
        return game;
    }

    /// <summary>
    /// Builds the menu section: a loader with an action queue and a chime, wired to
    /// FadeAndLoadProxy together with the unclamp event.
    /// </summary>
    GameObject BuildMenu()
    {
        GameObject menu = Engine.CreatePrefab("Menu");
        Add<SaveGroup>(menu, group => group.assetRef = new AssetReference("menu"));
        GameObject loader = Child(menu, "MainMenu");
        ActionQueue queue = Add<ActionQueue>(loader);
        GameObject chime = Child(loader, "Chime");
        AudioSource source = Add<AudioSource>(chime);
        AudioGroup audio = Add<AudioGroup>(chime, group =>
        {
            (group.source, group.mixerGroupPath, group.fadeEasing) = (source, "SFX", easing.curve);
            // 44100 samples at 44100 Hz make one second.
            group.clips.Add(AudioClip.Create("chime", 44100, 1, 44100, false));
        });
        Add<FadeAndLoadProxy>(loader, proxy => (proxy.queue, proxy.audio, proxy.unclampEvent) = (queue, audio, unclamp));
        return menu;
    }

    /// <summary>
    /// A LookDirection child is rotated to face lookDirection and becomes forceLookDir. The
    /// location's own bubble sits 2 units above it.
    /// </summary>
    Location Place(GameObject game, string name, Vector3 position, Vector3 lookDirection, string story)
    {
        GameObject place = Child(game, name, position);
        GameObject look = Child(place, "LookDirection");
        look.transform.rotation = Quaternion.LookRotation(lookDirection);
        return Add<Location>(place, location =>
        {
            (location.forceLookDir, location.playerInitLocDependency, location.playerCharInitDependency) = (look.transform, playerInitLoc, playerCharInit);
            location.dialogue = MakeDialogue(place, name + " Dialogue", new Vector3(0, 2, 0), story);
        });
    }

    /// <summary>
    /// The identifier is the lowercased name, so Ava becomes "ava", the player's defaultCharId.
    /// </summary>
    Character Person(GameObject game, string name, Vector3 position) =>
        Add<Character>(Child(game, name, position), character =>
        {
            character.identifier = name.ToLowerInvariant();
            (character.playerInitDependency, character.playerCharInitDependency, character.cameraRigInitDependency) = (playerInit, playerCharInit, cameraRigInit);
        });

    /// <summary>A dialogue with its bubble: a label and a background under an appearance, a collider, an arrow.</summary>
    Dialogue MakeDialogue(GameObject parent, string name, Vector3 position, string story)
    {
        GameObject bubble = Child(parent, name, position);
        // The bubble starts with its collider off and its appearance and arrow inactive.
        BoxCollider collider = Add<BoxCollider>(bubble, box => box.enabled = false);
        GameObject appearance = Child(bubble, "Appearance");
        appearance.SetActive(false);
        SpriteRenderer background = Add<SpriteRenderer>(Child(appearance, "Background"));
        // The label gets a RectTransform from the start, because the display takes its transform
        // cast to RectTransform.
        var labelObject = new GameObject("Label", typeof(RectTransform));
        labelObject.transform.SetParent(appearance.transform, false);
        GameObject arrowObject = Child(bubble, "Arrow");
        arrowObject.SetActive(false);
        // The ink file is read from a stories folder beside the executable. If the file is
        // missing, File.ReadAllText throws during Build.
        string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stories", story));
        // Each dialogue gets its own Blackboard, named after the bubble, and Dialogue mirrors ink
        // bool variables into it.
        Dialogue dialogue = Add<Dialogue>(bubble, d => (d.inkFile, d.variables) = (new TextAsset(text), Asset<Blackboard>(name + " Variables")));
        dialogue.display = Add<DialogueDisplay>(bubble, display =>
        {
            (display.label, display.labelRect, display.background) = (Add<TMP_Text>(labelObject), (RectTransform)labelObject.transform, background);
            (display.inputCollider, display.appearance, display.iconContainer) = (collider, appearance.transform, Child(appearance, "Icons").transform);
            // Size, colour and reset movement all share the one SharedAnimCurve.
            display.sizeEasing = display.colorEasing = display.resetMovement = easing;
            (display.onCameraStartedMoving, display.onCameraStoppedMoving, display.onCameraMoved) = (cameraStartedMoving, cameraStoppedMoving, cameraMoved);
            (display.onFocusedDialogueDisplay, display.onUnfocusedDialogueDisplay, display.onCameraRigInit) = (focused, unfocused, cameraRigInit);
            // The arrow's SpriteRenderer is added inside the arrow's setup, on the same object.
            display.dirArrow = Add<DialogueDirectionArrow>(arrowObject, arrow => arrow.appearance = Add<SpriteRenderer>(arrowObject));
            (display.enabledBackground, display.disabledBackground) = (new Sprite { name = "bubble" }, new Sprite { name = "bubble (disabled)" });
            (display.dialogue, display.visibleToPlayer) = (dialogue, true);
        });
        return dialogue;
    }
}
