/*
 * Builds the objects the game code expects (two cameras, three lights, networked prefabs, UI
 * panels wired into GameMasterUi, SpawnTokenUi and CustomNetworkManager, and a dropdown sample),
 * then turns text commands into network calls, UI events and input, each followed by one Engine
 * frame. Build must run before Run, because it resets Mirror and the engine and sets manager,
 * which the host and join commands use. Commands find their targets by object name or button label
 * among active scene objects. Show prints the active hierarchy depth-first.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// The engine's part: builds the scene as the Unity editor would have laid it out, and turns a user's
/// commands into the mouse, the keys and the frames. Art is a blank placeholder: objects with no picture.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Used for both wall.layer and the tokens' wallLayerMask. With 8 the mask is 1 &lt;&lt; 8 =
    /// 256, so a Raycast with that mask only sees colliders on layer 8.
    /// </summary>
    const int WallLayer = 8;
    /// <summary>
    /// Null until Build runs. Without it, "host" or "join" throws, and Run's catch prints the
    /// message.
    /// </summary>
    static CustomNetworkManager manager;

    public static void Build()
    {
        // Makes float.Parse in Run and the numbers printed by Show use "." decimals, whatever the
        // machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Clears connections, spawned objects, the scene and input first, so a second Build starts
        // afresh instead of adding a second set of objects.
        NetworkServer.Shutdown();
        Engine.Reset();

        foreach (var name in new[] { "GMCam", "PlayerCam" })
        {
            var camera = Make(name, null, name);
            // At z = -10, objects at z = 0 lie at depth 10. Engine's mouse picking needs this
            // depth to be positive.
            camera.transform.position = new Vector3(0, 0, -10);
            camera.AddComponent<Camera>();
        }
        var lights = new[] { new Vector3(6, 0, 0), new Vector3(0, 6, 0), new Vector3(30, 0, 0) };
        for (int i = 0; i < lights.Length; i++)
        {
            var light = Make("Light" + (i + 1), null, "Light");
            light.transform.position = lights[i];
            light.AddComponent<Light2D>();
        }

        var wall = Prefab("Wall", "Wall");
        wall.layer = WallLayer;
        wall.AddComponent<TokenController>();
        var wallCollider = wall.AddComponent<BoxCollider2D>();
        // With offset 0.95, the box spans local y from 0.95 - 0.95 = 0 to 0.95 + 0.95 = 1.9, so it
        // stands upward from the wall's position rather than centred on it.
        wallCollider.size = new Vector2(0.2f, 1.9f);
        wallCollider.offset = new Vector2(0, 0.95f);

        var map = Prefab("Map", "GMMap");
        map.AddComponent<TokenController>();
        map.AddComponent<BoxCollider2D>().size = new Vector2(16, 9);

        var grid = Prefab("GridManager", "Untagged");
        // The cell is itself a prefab, so it stays out of the scene until it is cloned.
        grid.AddComponent<GridTest>().cellPrefab = Prefab("Cell", "Untagged");

        // Made with Engine.Prefab, not Prefab, so it has no NetworkIdentity. Its Text child is
        // what Label falls back to when no TMP_Text is found.
        var entry = Engine.Prefab("PlayerInfo");
        entry.AddComponent<Button>();
        var entryText = Engine.Prefab("Text");
        entryText.transform.SetParent(entry.transform);
        entryText.AddComponent<Text>();

        var canvas = Make("Canvas");
        var ui = canvas.AddComponent<GameMasterUi>();
        ui.mapPrefab = map;
        // Either "click btnGeneratePanel" or its label text reaches this button, because Find
        // matches the name or the label.
        ui.btnGeneratePanel = Button("btnGeneratePanel", canvas, "Создать сетку");
        ui.btnSpawnTokenPanel = Button("btnSpawnTokenPanel", canvas, "Создать Токены");
        ui.battleState = Make("BattleState", canvas).AddComponent<TextMeshProUGUI>();

        ui.generateGridPanel = Make("GridPanel", canvas);
        var gridUi = ui.generateGridPanel.AddComponent<GenerateGridUi>();
        gridUi.width = Make("Width", ui.generateGridPanel).AddComponent<TMP_InputField>();
        gridUi.heigth = Make("Height", ui.generateGridPanel).AddComponent<TMP_InputField>();
        gridUi.cellSize = Make("CellSize", ui.generateGridPanel).AddComponent<TMP_InputField>();
        gridUi.generateButton = Button("Generate", ui.generateGridPanel, "Generate");

        ui.spawnTokenPanel = Make("TokenPanel", canvas);
        var spawnUi = ui.spawnTokenPanel.AddComponent<SpawnTokenUi>();
        spawnUi.playerInfoPrefab = entry;
        spawnUi.playerListContainer = Make("PlayerList", ui.spawnTokenPanel).transform;
        spawnUi.playerPrefab = Token("PlayerToken", "Player");
        spawnUi.gmPrefab = Token("GMToken", "GM");

        // Nothing connects until the "host" command calls StartHost.
        manager = Make("NetworkManager").AddComponent<CustomNetworkManager>();
        manager.gameMasterPrefab = PlayerObject("GameMasterPlayer", "GM");
        manager.gameMasterPrefab.AddComponent<WallManager>().linePrefab = wall;
        manager.playerPrefab = PlayerObject("Player", "Player");
        manager.gridManagerPrefab = grid;
        manager.playerUIManager = spawnUi;
        manager.gmUI = ui;

        var sampleObject = Make("DropdownSample");
        var sample = sampleObject.AddComponent<DropdownSample>();
        // Sets private fields by reflection, as the editor's serialized fields would. A wrong
        // field name makes GetField return null, and the SetValue call then throws, stopping
        // Build.
        void Serialize(string field, object value) =>
            typeof(DropdownSample).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sample, value);
        Serialize("text", Make("Result", sampleObject).AddComponent<TextMeshProUGUI>());
        Serialize("dropdownWithoutPlaceholder", Make("Dropdown", sampleObject).AddComponent<TMP_Dropdown>());
        var withPlaceholder = Make("DropdownWithPlaceholder", sampleObject).AddComponent<TMP_Dropdown>();
        withPlaceholder.value = -1;
        Serialize("dropdownWithPlaceholder", withPlaceholder);
        Button("Submit", sampleObject, "Submit").onClick.AddListener(sample.OnButtonClick);

        // Sends Start to every live behaviour, so the first command already sees started
        // components.
        Engine.Frame();
    }

    static GameObject Make(string name, GameObject parent = null, string tag = "Untagged")
    {
        // The public constructor adds the object to the scene at once. Prefab's objects are kept
        // out.
        var made = new GameObject(name) { tag = tag };
        made.transform.SetParent(parent?.transform);
        return made;
    }

    static GameObject Prefab(string name, string tag)
    {
        var prefab = Engine.Prefab(name);
        prefab.tag = tag;
        // Every prefab gets a NetworkIdentity, since NetworkServer.Spawn throws without one.
        prefab.AddComponent<NetworkIdentity>();
        return prefab;
    }

    static GameObject PlayerObject(string name, string tag)
    {
        var player = Prefab(name, tag);
        player.AddComponent<PlayerData>();
        player.AddComponent<PlayerController>();
        player.AddComponent<Rigidbody2D>();
        return player;
    }

    static GameObject Token(string name, string tag)
    {
        var token = Prefab(name, tag);
        token.AddComponent<TokenController>();
        token.AddComponent<LightManager>().wallLayerMask = 1 << WallLayer;
        token.AddComponent<BoxCollider2D>();
        return token;
    }

    // A button whose first child is its label.
    static Button Button(string name, GameObject parent, string label)
    {
        var button = Make(name, parent);
        Make("Label", button).AddComponent<TextMeshProUGUI>().text = label;
        return button.AddComponent<Button>();
    }

    /// <summary>
    /// GetComponentInChildren checks the object itself first, then its active children. A button's
    /// label therefore comes from its "Label" child. TMP text wins over legacy Text, and the result
    /// is null when neither exists.
    /// </summary>
    static string Label(Component component) =>
        component.GetComponentInChildren<TMP_Text>()?.text ?? component.GetComponentInChildren<Text>()?.text;

    /// <summary>
    /// Takes the first match in creation order. Each object is tested by name first, then by label
    /// when byLabel is set. When nothing matches it throws ArgumentException, which Run prints,
    /// e.g. "click: no active Button X".
    /// </summary>
    static T Find<T>(string name, bool byLabel = false) where T : Component =>
        Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>())
            .FirstOrDefault(c => c != null && (c.name == name || byLabel && Label(c) == name))
        ?? throw new ArgumentException($"no active {typeof(T).Name} {name}");

    /// <summary>Runs one command, then one frame. An unknown command says so and is skipped.</summary>
    public static void Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line runs no frame.
        if (words.Length == 0) return;
        // A missing word throws IndexOutOfRangeException and a non-number throws FormatException.
        // Both are caught, printed, and the frame still runs.
        int Number(int index) => int.Parse(words[index]);
        try
        {
            switch (words[0])
            {
                case "host": manager.StartHost(); break;
                case "join": manager.StartClient(); break;
                // Hands the local mouse and keys to connection id N. An unknown id throws
                // KeyNotFoundException.
                case "as": NetworkClient.connection = NetworkServer.connections[Number(1)]; break;
                case "leave": NetworkServer.connections[Number(1)].Disconnect(); break;
                case "click": Find<Button>(words[1], true).onClick.Invoke(); break;
                // Joins the remaining words with single spaces, so "type Width 1   2" sets "1 2".
                case "type": Find<TMP_InputField>(words[1]).text = string.Join(' ', words.Skip(2)); break;
                case "pick": Find<TMP_Dropdown>(words[1]).value = Number(2); break;
                case "mouse": Input.Move(float.Parse(words[1]), float.Parse(words[2])); break;
                case "press": Input.Press(Number(1)); break;
                case "release": Input.Release(Number(1)); break;
                case "key": Input.Key(Enum.Parse<KeyCode>(words[1])); break;
                case "scroll": Input.Scroll(float.Parse(words[1])); break;
                // "wait 3" runs three frames here plus the one after the switch: four in all.
                case "wait": for (int i = 0; i < Number(1); i++) Engine.Frame(); break;
                case "show":
                    foreach (var root in Engine.Objects.Where(o => o.transform.parent == null)) Show(root, "");
                    break;
                default:
                    Console.WriteLine($"Unknown command: {line}");
                    // Returns before the frame, unlike a failed command, which still gets one.
                    return;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"{words[0]}: {e.Message}");
        }
        Engine.Frame();
    }

    static void Show(GameObject shown, string indent)
    {
        // Returning here also hides the whole subtree of an inactive object.
        if (!shown.activeSelf) return;
        var t = shown.transform;
        var line = indent + shown.name + (shown.tag == "Untagged" ? "" : $" [{shown.tag}]") + " " + t.position;
        // A turn of θ about z stores z = sin(θ/2) and w = cos(θ/2), so doubling atan2 gives θ
        // back. For 90°, z = w ≈ 0.7071, atan2 gives 45°, and doubling gives 90.
        float angle = 2 * MathF.Atan2(t.rotation.z, t.rotation.w) * Mathf.Rad2Deg;
        // The threshold keeps float noise from printing as a rotation.
        if (MathF.Abs(angle) > 0.005f) line += $" rot {angle:0.00}";
        if (t.localScale != new Vector3(1, 1, 1)) line += " scale " + t.localScale;
        var text = shown.GetComponent<TMP_Text>()?.text ?? shown.GetComponent<Text>()?.text ?? shown.GetComponent<TMP_InputField>()?.text;
        if (text != null) line += $" \"{text.Replace("\n", "\\n")}\"";
        if (shown.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) line += $" value {dropdown.value}";
        if (shown.GetComponent<Light2D>() is Light2D light) line += light.enabled ? " light on" : " light off";
        if (shown.GetComponent<Camera>() is Camera camera) line += $" fov {camera.fieldOfView}";
        if (shown.GetComponent<TokenController>()?.owner?.connectionToClient is NetworkConnectionToClient owner) line += $" owner {owner.connectionId}";
        Console.WriteLine(line);
        // Prints only a count past 20 children, keeping large subtrees to one line.
        if (t.childCount > 20) Console.WriteLine($"{indent}  ({t.childCount} children)");
        else for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i).gameObject, indent + "  ");
    }
}
