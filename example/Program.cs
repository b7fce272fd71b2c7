// Does the Unity player's part: builds the scenes as their scene files would hold them, runs the frames,
// feeds the mouse from typed commands and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Main, Boot and Run all drive one static engine, so the tests can call Boot and Run directly in
/// place of the console loop.
/// </summary>
public static class Player
{
    /// <summary>
    /// Length of one engine frame in seconds: 30 steps make one second of game time, so "wait 1.1"
    /// is 33 frames.
    /// </summary>
    public const float frame = 1f / 30;
    const string usage = "commands: start | mouse X Y | down | up | wait S | quit";

    /// <summary>
    /// The UI areas that take pointer events, each with the part of the screen it covers.
    /// </summary>
    public static readonly List<(Func<Vector3, bool> covers, GameObject area)> pointerAreas = new();

    public static void Main()
    {
        // The invariant culture makes float.TryParse read "2.5" as two and a half, and makes
        // printed numbers use a dot, whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Boot();
        Console.WriteLine(usage + "\n" + Print());
        string line;
        // Ends at the end of input, where ReadLine gives null, or at "quit" with any spaces around
        // it.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // A rejected command steps no frame and prints the usage again in place of the screen.
            Console.WriteLine(Run(line) ? Print() : usage);
        }
    }

    /// <summary>
    /// Lists the scenes in the build and loads the first, the menu.
    /// </summary>
    public static void Boot()
    {
        // Scene builders run only inside LoadScene, after the engine has cleared the previous
        // scene; the menu holds nothing but a Loader on an object named Play.
        SceneManager.AddScene("menu", () => new GameObject("Play").AddComponent<Loader>());
        SceneManager.AddScene("main", BuildMain);
        // Boot can run more than once in one process, as the tests do, so the button is released
        // and the mouse centred before anything reads them: 400, 300 at the default 800 by 600.
        Input.SetButton("Fire1", false);
        Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        SceneManager.LoadScene("menu");
        // This step runs Awake and Start of the menu's Loader and copies the released button into
        // the previous frame's state, so a later "down" reads as a fresh press.
        Engine.Step(frame);
    }

    /// <summary>
    /// Carries out one command and runs its frames; false for a command it doesn't know.
    /// </summary>
    public static bool Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The command with its count of words, as "mouse3".
        string command = words.Length > 0 ? words[0] + words.Length : "";
        // Commands with extra or missing words fail every test here: "start now" becomes "start2"
        // and "wait" alone becomes "wait1", so both end in the else branch.
        if (command == "start1")
        {
            // The menu's Play button.
            UnityEngine.Object.FindFirstObjectByType<Loader>().LoadGame();
        }
        else if (command == "mouse3" && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y))
        {
            // Only areas that hold the new position but not the old one get OnPointerEnter: moving
            // from (400, 300) to (400, 590) enters the top band, a later move to (400, 595) enters
            // nothing, and a corner such as (5, 5) enters the bottom and left bands at once.
            Vector3 before = Input.mousePosition;
            Input.mousePosition = new Vector3(x, y, 0);
            // The event system: the UI area that the pointer enters gets OnPointerEnter.
            foreach (var (covers, area) in pointerAreas.Where(a => a.covers(Input.mousePosition) && !a.covers(before)))
            {
                area.GetComponent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData());
            }
        }
        else if (command == "down1" || command == "up1")
        {
            // Only changes the held set; the single frame stepped below is the one in which
            // GetButtonDown or GetButtonUp reads true.
            Input.SetButton("Fire1", command == "down1");
        }
        else if (command == "wait2" && float.TryParse(words[1], out float seconds))
        {
            // Runs one frame fewer than the rounded count because the step after the branches
            // makes it up: "wait 1.1" is 1.1 × 30 = 33 frames, 32 here and one below; "wait 0" or
            // a negative time still advances one frame.
            for (int i = 1; i < Math.Round(seconds / frame); i++)
            {
                Engine.Step(frame);
            }
        }
        else
        {
            return false;
        }
        // Every accepted command, a mouse move included, advances exactly one frame, so Update
        // sees each new input once.
        Engine.Step(frame);
        return true;
    }

    static string Print()
    {
        Camera cam = Camera.main;
        GameManager game = GameManager.GM;
        // The menu scene has no tagged camera, so this branch covers the screen before "start".
        if (!cam)
        {
            return "menu: Play (type start)";
        }
        Vector3 target = cam.GetComponent<SmoothLookAt>().target.position;
        Vector3 look = cam.transform.rotation * Vector3.forward;
        // Where the camera's line of sight crosses the plane z = target.z: a camera at z −10
        // looking along +z toward a target at z 0 scales look (0, 0, 1) by 10, giving (cam.x,
        // cam.y, 0).
        Vector3 lookAt = cam.transform.position + look * ((target.z - cam.transform.position.z) / look.z);
        // Each plug in a group prints its array index, its lamp material and its screen pixel
        // rounded to whole numbers.
        string Row(string label, Component[] parts) => label + ": " + string.Join("  ", parts.Select((part, id) =>
        {
            Vector3 pixel = cam.WorldToScreenPoint(part.transform.position);
            return $"{id} {part.GetComponent<MeshRenderer>().material.name} ({pixel.x:F0},{pixel.y:F0})";
        }));
        // A portrait prints as "-" when its Image is disabled or has no sprite, and otherwise as
        // the sprite's name.
        string Shown(Image image) => image.enabled && image.sprite ? image.sprite.name : "-";
        return $"time {Time.time:F2}s  ringtone {(game.suoneria.isPlaying ? "playing" : "off")}  "
            + $"camera target {target}  camera looks at {lookAt}\n"
            + string.Join("\n", Row("L slots", game.lSlots), Row("L jacks", game.lJacks),
                Row("R slots", game.rSlots), Row("R jacks", game.rJacks)) + "\n"
            + $"npc: \"{game.testoNpc.text}\"  player: \"{game.testoPlayer.text}\"\n"
            + $"portraits: left {Shown(game.leftSprite)}  right {Shown(game.rightSprite)}  "
            + $"main {Shown(game.mainSprite)}  mainR {Shown(game.mainSpriteR)}";
    }

    /// <summary>
    /// The scene "main": camera, edge areas, the board with its slots and jacks, and the GameManager.
    /// </summary>
    public static void BuildMain()
    {
        // SmoothLookAt and CamManager get the same target Transform: the edge areas move it
        // through CamManager, and the camera turns toward it.
        Transform target = new GameObject("CamTarget").transform;
        // Camera.main finds the camera by this tag.
        GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
        // With the default rotation the camera looks along +z, so the plugs at z 0 and the board
        // at z 1 are 10 and 11 units in front of it.
        cam.transform.position = new Vector3(0, 0, -10);
        cam.AddComponent<Camera>();
        cam.AddComponent<SmoothLookAt>().target = target;
        CamManager camManager = cam.AddComponent<CamManager>();
        camManager.camTarget = target;
        camManager.minLim = new Vector2(0.05f, 0.05f);
        camManager.maxLim = new Vector2(0.95f, 0.95f);
        camManager.minTargetPos = new Vector3(-3, -2, 0);
        camManager.maxTargetPos = new Vector3(3, 2, 0);

        // Bands 30 pixels wide along the top, bottom, left and right edges, ids 0 to 3.
        Func<Vector3, bool>[] bands =
        {
            p => p.y >= Screen.height - 30, p => p.y < 30, p => p.x < 30, p => p.x >= Screen.width - 30
        };
        // pointerAreas is static and Engine.Clear leaves it alone, so without this each rebuild of
        // the scene would add four more areas tied to objects of a dropped scene.
        pointerAreas.Clear();
        // The list index, the area's id and the band index match. At 800 by 600 the bands are y ≥
        // 570, y < 30, x < 30 and x ≥ 770, and they read Screen on each check.
        for (int id = 0; id < 4; id++)
        {
            GameObject area = new GameObject("MouseArea" + id);
            MouseArea mouseArea = area.AddComponent<MouseArea>();
            mouseArea.id = id;
            mouseArea.cManager = camManager;
            pointerAreas.Add((bands[id], area));
        }

        // The board sits behind the plugs (z 0.9 to 1.1, against −0.1 to 0.1 for the plugs) and
        // spans 40 by 30 units, so a press that misses every plug still hits the board.
        GameObject board = new GameObject("Board");
        board.transform.position = new Vector3(0, 0, 1);
        board.AddComponent<BoxCollider>().size = new Vector3(40, 30, 0.2f);

        // The order matters: Slot and Jack assign these by index as spenta, accesa, inUso,
        // connessa, every plug starts with spia[0], and all plugs share these four instances.
        Material[] spia = Array.ConvertAll(new[] { "spiaSpenta", "spiaAccesa", "spiaInUso", "spiaConnessa" },
            n => new Material { name = n });
        AudioClip plug = new AudioClip { name = "jackplug" };
        AudioClip unplug = new AudioClip { name = "jackunplug" };
        AudioClip cable = new AudioClip { name = "cable" };
        // Shared setup of a slot or a jack: an object named and tagged with tag at (x, y, 0), a
        // collider 0.8 units square and a lamp renderer.
        GameObject Plug(string tag, float x, float y)
        {
            GameObject plugged = new GameObject(tag) { tag = tag };
            plugged.transform.position = new Vector3(x, y, 0);
            plugged.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.2f);
            plugged.AddComponent<MeshRenderer>().material = spia[0];
            return plugged;
        }
        SlotManager Slot(float x)
        {
            GameObject slot = Plug("Slot", x, 1.5f);
            SlotManager manager = slot.AddComponent<SlotManager>();
            manager.slotSpiaRenderer = slot.GetComponent<MeshRenderer>();
            (manager.spiaSpenta, manager.spiaAccesa, manager.spiaInUso, manager.spiaConnessa) = (spia[0], spia[1], spia[2], spia[3]);
            (manager.jackIn, manager.jackplug, manager.jackunplug) = (slot.AddComponent<AudioSource>(), plug, unplug);
            return manager;
        }
        JackManager Jack(float x)
        {
            GameObject jack = Plug("Jack", x, -1.5f);
            // Jacks sit at y −1.5, below the slots at 1.5; turning a square collider by −90° about
            // z leaves its footprint unchanged.
            jack.transform.eulerAngles = new Vector3(0, 0, -90);
            JackManager manager = jack.AddComponent<JackManager>();
            manager.jackSpiaRenderer = jack.GetComponent<MeshRenderer>();
            (manager.spiaSpenta, manager.spiaAccesa, manager.spiaInUso, manager.spiaConnessa) = (spia[0], spia[1], spia[2], spia[3]);
            // Starts at −1, the value the tests also expect on every jack once a call has ended.
            manager.slotDest = -1;
            // The jack's own AudioSource, with the cable clip, is the sound the tests expect to
            // play while the jack is dragged.
            jack.AddComponent<AudioSource>().clip = cable;
            return manager;
        }

        GameObject gm = new GameObject("GameManager");
        GameManager game = gm.AddComponent<GameManager>();
        // Each side gets three slots and three jacks at the same x, in index order: the left side
        // at x −5, −4, −3 and the right side at 3, 4, 5.
        int[] places = { 0, 1, 2 };
        game.lSlots = Array.ConvertAll(places, i => Slot(i - 5));
        game.rSlots = Array.ConvertAll(places, i => Slot(i + 3));
        game.lJacks = Array.ConvertAll(places, i => Jack(i - 5));
        game.rJacks = Array.ConvertAll(places, i => Jack(i + 3));
        game.testoNpc = new GameObject("TestoNpc").AddComponent<Text>();
        game.testoPlayer = new GameObject("TestoPlayer").AddComponent<Text>();
        game.leftSprite = new GameObject("LeftSprite").AddComponent<Image>();
        game.rightSprite = new GameObject("RightSprite").AddComponent<Image>();
        game.mainSprite = new GameObject("MainSprite").AddComponent<Image>();
        game.mainSpriteR = new GameObject("MainSpriteR").AddComponent<Image>();
        game.suoneria = gm.AddComponent<AudioSource>();
        game.suoneriaClip = new AudioClip { name = "suoneria" };
        // Four portraits, personaggio0 to personaggio3; in the tests the attore of a line picks
        // the portrait with that number.
        game.personaggi = Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => new Sprite { name = "personaggio" + i });
        // Every line gets a delay of 2, and stop defaults to false.
        GameManager.Diago Line(int attore, bool leftIcon, string testo, bool stop = false) =>
            new GameManager.Diago { attore = attore, delay = 2, leftIcon = leftIcon, testo = testo, stop = stop };
        // Entries 2 and 4 are stop lines, so in the tests the first call plays entries 0 to 2 and
        // the next call starts at entry 3.
        game.dialoghi = new[]
        {
            Line(2, true, "Hello? Put me through to the doctor, please."),
            Line(3, false, "Doctor's office, how can I help?"),
            Line(0, false, "You're connected, go ahead.", true),
            Line(1, true, "Switchboard. Who do you want, caller?"),
            Line(3, true, "The station, quickly!", true),
        };
    }
}
