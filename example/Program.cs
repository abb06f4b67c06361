// The start: does the engine's part for the game's scripts. It builds the game's scene from the real
// classes, runs the frame loop, feeds typed commands as input and prints what the screen would show.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Reads the options, builds the scene, then runs each typed line as words. Number-format errors
/// and exceptions thrown by methods called by name are reported, and the loop goes on.
/// </summary>
public static class Program
{
    /// <summary>Game time that passes after each command, as it would while a player looks and reaches.</summary>
    const float settle = 3f;

    public static void Main(string[] args)
    {
        // --data PATH takes precedence over GAME_DATA_PATH. If --data is the last word it has no
        // path, and the environment variable is used instead.
        int data = Array.IndexOf(args, "--data");
        string dataPath = data >= 0 && data + 1 < args.Length ? args[data + 1] : System.Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        // An empty or unset path leaves persistentDataPath unchanged.
        if (!string.IsNullOrEmpty(dataPath)) Application.persistentDataPath = dataPath;
        Debug.logEnabled = args.Contains("--log");

        // Play comes before Build, and Run(settle) after it, so the scene has had settle seconds
        // of game time before the first Show.
        Engine.Play();
        GameScene scene = GameScene.Build();
        Engine.Run(settle);
        Console.WriteLine($"Saves in {Application.persistentDataPath}. Commands: tap X Y, drag X1 Y1 X2 Y2, scroll X Y AMOUNT, key up|down|left|right|confirm, wait SECONDS, show, call OBJECT METHOD ARGS..., quit");
        Console.WriteLine(Show(scene));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines are skipped. quit leaves the loop, so Engine.Quit still runs.
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            // Exceptions other than these two are not caught here.
            try
            {
                Console.WriteLine(Run(scene, words));
            }
            catch (FormatException)
            {
                Console.WriteLine($"Could not read the numbers in '{line}'.");
            }
            catch (TargetInvocationException exception)
            {
                // InnerException holds what the invoked method itself threw.
                Console.WriteLine($"'{line}' threw: {exception.InnerException?.Message}");
            }
        }
        Engine.Quit();
    }

    /// <summary>
    /// The invariant culture makes "1.5" parse the same on any locale. A word that is not a number
    /// throws FormatException, which Main reports.
    /// </summary>
    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// <summary>Runs one typed command and says what came of it.</summary>
    public static string Run(GameScene scene, string[] words)
    {
        // Each case drives the raycaster's input actions as a device would. Every case except the
        // error messages, wait, show and call falls through to a settle run and a Show.
        var input = InputRaycaster.current.input;
        // Matching both the word and the count means "tap 10", with one number missing, reaches
        // the default.
        switch (words[0], words.Length)
        {
            case ("tap", 3):
                input.pointer.point.Perform(new Vector2(Number(words[1]), Number(words[2])));
                input.pointer.press.Press();
                // One frame passes between press and release, so the press is held for a frame
                // before the tap.
                Engine.Step();
                input.pointer.press.Release();
                input.pointer.tap.Perform(1f);
                break;
            case ("drag", 5):
                Vector2 from = new(Number(words[1]), Number(words[2])), to = new(Number(words[3]), Number(words[4]));
                input.pointer.point.Perform(from);
                input.pointer.press.Press();
                // Ten frames pass while the pointer is held, each moving the point a tenth of the
                // way. For example, a drag from 0,0 to 100,0 visits 10, 20, … up to 100.
                for (int step = 1; step <= 10; step++)
                {
                    Engine.Step();
                    input.pointer.point.Perform(Vector2.Lerp(from, to, step / 10f));
                }
                input.pointer.press.Release();
                break;
            case ("scroll", 4):
                input.pointer.point.Perform(new Vector2(Number(words[1]), Number(words[2])));
                input.pointer.scroll.Perform(Number(words[3]));
                break;
            case ("key", 2):
                // "up" becomes keyboard/switchPOVup, while "confirm" is used as it is.
                string name = words[1] == "confirm" ? "confirm" : "switchPOV" + words[1];
                var action = input.FindAction("keyboard/" + name);
                // An unknown key such as "jump" returns this message, and no settle runs.
                if (action == null) return $"No key '{words[1]}': up, down, left, right or confirm.";
                action.Press();
                Engine.Step();
                action.Release();
                break;
            case ("wait", 2):
                // wait runs exactly the given seconds and skips the extra settle.
                Engine.Run(Number(words[1]));
                return Show(scene);
            case ("show", 1):
                return Show(scene);
            case ("call", >= 3):
                // Words after the method name are the arguments, so "call Well Foo" calls with
                // none.
                string called = Call(scene, words[1], words[2], words[3..]);
                Engine.Run(settle);
                return called + "\n" + Show(scene);
            default:
                return $"Unknown command '{string.Join(' ', words)}'.";
        }
        Engine.Run(settle);
        return Show(scene);
    }

    /// <summary>What a UnityEvent wired in the inspector does: a public method of a component on the named object.</summary>
    static string Call(GameScene scene, string objectName, string methodName, string[] args)
    {
        GameObject target = Find(scene, objectName);
        if (target == null) return $"No object named '{objectName}' in the scene.";
        // Tries each MonoBehaviour's public methods of that name and argument count. An overload
        // is skipped when any word fails to convert, and the first one that every word fits is
        // invoked.
        foreach (MonoBehaviour component in target.GetComponents<MonoBehaviour>())
        {
            foreach (MethodInfo method in component.GetType().GetMethods().Where(m => m.Name == methodName && m.GetParameters().Length == args.Length))
            {
                object[] values = method.GetParameters().Select((parameter, i) => Convert(scene, args[i], parameter.ParameterType)).ToArray();
                if (values.Contains(null)) continue;
                method.Invoke(component, values);
                return $"Called {component.GetType().Name}.{methodName} on {objectName}.";
            }
        }
        return $"'{objectName}' has no public method {methodName} taking {args.Length} argument(s) like those.";
    }

    /// <summary>
    /// Strings pass through unchanged. Booleans and numbers parse or give null. Any other type is
    /// looked up as a named object and returned as that GameObject or as its first component of the
    /// type.
    /// </summary>
    static object Convert(GameScene scene, string word, Type type)
    {
        if (type == typeof(string)) return word;
        if (type == typeof(bool)) return bool.TryParse(word, out bool flag) ? flag : null;
        if (type == typeof(float) || type == typeof(int))
        {
            // Ints go through float, so "2.7" becomes 3 after ChangeType's rounding.
            return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? System.Convert.ChangeType(number, type) : null;
        }
        GameObject found = Find(scene, word);
        if (type == typeof(GameObject)) return found;
        return found?.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
    }

    /// <summary>
    /// The first object with the name wins, so a repeated name such as LookDirection resolves to
    /// whichever is found first.
    /// </summary>
    static GameObject Find(GameScene scene, string name) =>
        scene.root.GetComponentsInChildren<Transform>().Select(t => t.gameObject).FirstOrDefault(o => o.name == name);

    /// <summary>The camera, the focused bubble, each visible bubble's text and screen position, and each sound playing.</summary>
    public static string Show(GameScene scene)
    {
        Camera camera = scene.cameraRig.mainCam;
        var lines = new System.Collections.Generic.List<string>
        {
            $"camera at {camera.transform.position} looking {camera.transform.forward}, background {camera.backgroundColor}",
        };
        // Before the player and its character are set, the player line is left out.
        if (Player.current && Player.current.character)
        {
            lines.Add($"player: {Player.current.character.name} at {(Player.current.character.location ? Player.current.character.location.name : "no location")}");
        }
        lines.Add($"focused: {(scene.cameraRig.focusedDisplay ? scene.cameraRig.focusedDisplay.name : "none")}");
        foreach (DialogueDisplay display in scene.root.GetComponentsInChildren<DialogueDisplay>().Where(d => d.visible))
        {
            Vector3 screen = camera.WorldToScreenPoint(display.appearance.position);
            // A screen z of zero or below means the point lies behind the camera, so x and y are
            // not reported for it.
            string where = screen.z > 0 ? $"at ({screen.x:F0}, {screen.y:F0})" : "behind the camera";
            // An active arrow is reported as off screen, along with the arrow's own screen
            // position.
            if (display.dirArrow.gameObject.activeSelf)
            {
                Vector3 arrow = camera.WorldToScreenPoint(display.dirArrow.transform.position);
                where += $", off screen: arrow at ({arrow.x:F0}, {arrow.y:F0})";
            }
            lines.Add($"  {display.name}: \"{display.label.text}\" {where}");
        }
        // Only sources that are playing at this moment are listed.
        foreach (AudioSource source in scene.root.GetComponentsInChildren<AudioSource>().Where(source => source.isPlaying))
        {
            lines.Add($"  sound {source.name} through {(source.outputAudioMixerGroup ? source.outputAudioMixerGroup.name : "no group")} at volume {source.volume:F2}");
        }
        return string.Join("\n", lines);
    }
}
