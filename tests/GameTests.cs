/*
 * Plays the example through Player.Run with the same commands a person would type, so every step
 * advances real engine frames, and the checks read back the GameManager that the main scene built.
 * Helpers project a component's world position to a screen pixel through the main camera and
 * replay moves, presses and releases over it. Drags and clicks therefore go through the same
 * raycasts, OnMouseDown calls and edge bands as play does. Each test begins with Player.Boot,
 * which reloads the menu and clears the engine, and all but the first go on through StartGame to a
 * fresh main scene. The ringing jack is found through isRing, never assumed by index.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each job of shared/JOBS.md played through the example's scenes as a player plays it, with the
/// rules it rests on.
/// </summary>
public class GameTests
{
    /// <summary>
    /// StartGame sets this; xUnit makes a new instance for each test, so it never carries over.
    /// </summary>
    GameManager game;

    /// <summary>
    /// A mistyped command fails the test here instead of being rejected with a silent false.
    /// </summary>
    static void Run(string command) => Assert.True(Player.Run(command));

    /// <summary>
    /// The z of the result is the depth in front of the camera, which the mouse command drops.
    /// </summary>
    static Vector3 Pixel(Component c) => Camera.main.WorldToScreenPoint(c.transform.position);

    /// <summary>
    /// Rounded to whole pixels, as a typed command would give them.
    /// </summary>
    static void Mouse(Vector3 pixel) => Run($"mouse {Math.Round(pixel.x)} {Math.Round(pixel.y)}");

    /// <summary>
    /// Each Run steps one frame, so the press, the move and the release land in separate frames,
    /// and GetButtonDown and GetButtonUp each fire once.
    /// </summary>
    static void Drag(Component from, Component to)
    {
        Mouse(Pixel(from));
        Run("down");
        Mouse(Pixel(to));
        Run("up");
    }

    /// <summary>
    /// A press and a release without moving: two frames over the same pixel.
    /// </summary>
    static void Click(Component c)
    {
        Mouse(Pixel(c));
        Run("down");
        Run("up");
    }

    /// <summary>
    /// The lamp state is read from the name of the current material.
    /// </summary>
    static string Light(Component c) => c.GetComponent<MeshRenderer>().material.name;

    void StartGame()
    {
        Player.Boot();
        Run("start");
        game = GameManager.GM;
    }

    // The ringing jack of a side and the slot it must go to.
    static (JackManager jack, SlotManager slot) Ringing(JackManager[] jacks, SlotManager[] slots)
    {
        // Exactly one jack per side may ring. Its slot must match both slotDest and tipo, because
        // both sides number their slots 0 to 2.
        JackManager jack = Assert.Single(jacks, j => j.isRing);
        return (jack, slots.Single(s => s.id == jack.slotDest && s.tipo == jack.tipo));
    }

    void Connect()
    {
        // 1.1 s is 33 frames, a little past the one second before the first call rings.
        Run("wait 1.1");
        foreach (var (jack, slot) in new[] { Ringing(game.lJacks, game.lSlots), Ringing(game.rJacks, game.rSlots) })
        {
            Drag(jack, slot);
        }
    }

    // Which sprite each portrait shows (left, right, main, mainR), and the NPC's and the player's text.
    string Screen() => string.Join(",", new[] { game.leftSprite, game.rightSprite, game.mainSprite, game.mainSpriteR }
        .Select(i => i.enabled && i.sprite ? i.sprite.name : "-")) + $" npc '{game.testoNpc.text}' player '{game.testoPlayer.text}'";

    [Fact]
    public void PlayInTheMenuLoadsTheMainScene()
    {
        Player.Boot();
        // Boot leaves only the menu scene, which has no GameManager.
        Assert.Null(UnityEngine.Object.FindFirstObjectByType<GameManager>());
        Run("start");
        Assert.Same(GameManager.GM, UnityEngine.Object.FindFirstObjectByType<GameManager>());
    }

    [Fact]
    public void ACallRingsOneJackAndSlotOnEachSideASecondAfterTheStart()
    {
        StartGame();
        Assert.Equal("-,-,-,- npc '' player ''", Screen());
        Assert.False(game.suoneria.isPlaying);
        Run("wait 1.1");
        Assert.True(game.suoneria.isPlaying);
        foreach (var (jacks, slots, tipo) in new[] { (game.lJacks, game.lSlots, 0), (game.rJacks, game.rSlots, 1) })
        {
            // On each side array order is id order, and tipo is 0 on the left and 1 on the right.
            var numbers = new[] { (0, tipo), (1, tipo), (2, tipo) };
            Assert.Equal(numbers, slots.Select(s => (s.id, s.tipo)));
            Assert.Equal(numbers, jacks.Select(j => (j.id, j.tipo)));
            var (jack, slot) = Ringing(jacks, slots);
            Assert.Single(slots, s => s.isRing);
            Assert.True(slot.isRing);
            Assert.Equal(("spiaAccesa", "spiaAccesa"), (Light(jack), Light(slot)));
        }
    }

    [Fact]
    public void EdgeAreasStepTheCameraTargetThroughMinDefaultAndMax()
    {
        StartGame();
        Transform target = Camera.main.GetComponent<SmoothLookAt>().target;
        // y 590 lies in the top band (y ≥ 570 on a screen 600 high), so entering it moves the
        // target to its upper limit of 2.
        Run("mouse 400 590");
        Assert.Equal(2, target.position.y);
        // From an extreme, the opposite edge comes back to default; a second entry reaches the other extreme.
        foreach (float y in new[] { 0f, -2f })
        {
            // The pointer must go back to the middle first, because OnPointerEnter fires only on
            // entering a band, not while the pointer stays in it.
            Run("mouse 400 300");
            Run("mouse 400 5");
            Assert.Equal(y, target.position.y);
        }
        MouseArea right = Player.pointerAreas.Select(a => a.area.GetComponent<MouseArea>()).Single(m => m.id == 3);
        right.SetDisabled();
        // A disabled area ignores the entry, so the target keeps x 0.
        Run("mouse 795 300");
        Assert.Equal(0, target.position.x);
        right.SetEnabled();
        Run("mouse 400 300");
        Run("mouse 795 300");
        Assert.Equal(3, target.position.x);
    }

    [Fact]
    public void TheCameraTurnsTowardItsTarget()
    {
        StartGame();
        SmoothLookAt look = Camera.main.GetComponent<SmoothLookAt>();
        Run("mouse 795 300");
        // Damped: one frame turns it part of the way, a second all of it.
        Assert.InRange(Pixel(look.target).x, 401, 555);
        Run("wait 1");
        // "wait 1" is 30 frames, enough for the damped turn to centre the target within half a
        // pixel.
        Assert.Equal(400, Pixel(look.target).x, 0.5);
        look.smooth = false;
        Run("mouse 400 300");
        Transform cam = Camera.main.transform;
        Vector3 toTarget = (look.target.position - cam.position).normalized;
        Assert.True(Vector3.Distance(toTarget, cam.rotation * -Vector3.forward) < 1e-4f);
    }

    [Fact]
    public void ADraggedJackFollowsThePointerAndGoesBackWhenDroppedOffASlot()
    {
        StartGame();
        Run("wait 1.1");
        JackManager jack = Ringing(game.lJacks, game.lSlots).jack;
        Vector3 start = jack.transform.position;
        // The grab point is 20 px right of and above the jack's centre, so the check below can see
        // that the jack keeps that offset from the pointer.
        Vector3 grab = Pixel(jack) + new Vector3(20, 20, 0);
        Mouse(grab);
        Run("down");
        // While the jack is held, its collider is off and its cable sound plays.
        Assert.False(jack.GetComponent<Collider>().enabled);
        Assert.True(jack.GetComponent<AudioSource>().isPlaying);
        Mouse(grab + new Vector3(0, -100, 0));
        Assert.Equal(start.x, jack.transform.position.x, 1e-4);
        // The centre starts 20 px below grab.y, and the pointer then moves down 100, so the centre
        // should be near grab.y − 120; the range allows 10 px either way.
        Assert.InRange(Pixel(jack).y, grab.y - 130, grab.y - 110);
        Run("up");
        // Released where there is no slot, the jack returns to its exact starting position.
        Assert.Equal(start, jack.transform.position);
        Assert.True(jack.GetComponent<Collider>().enabled);
        Assert.False(jack.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void APluggedJackStaysButOnlyTheRightOneCountsAndCantBeClickedOut()
    {
        StartGame();
        Run("wait 1.1");
        var (jack, slot) = Ringing(game.lJacks, game.lSlots);
        JackManager rightJack = Ringing(game.rJacks, game.rSlots).jack;
        // A jack of the other side, into the slot of its number, and one of this side meant for another slot.
        foreach (var (wrong, target) in new[] { (rightJack, game.lSlots[rightJack.slotDest]), (jack, game.lSlots.First(s => s != slot)) })
        {
            Vector3 start = wrong.transform.position;
            Drag(wrong, target);
            Assert.Equal(target.transform.position, wrong.transform.position);
            // A wrong plug still lights both as connected and plays the plug sound, but adds
            // nothing to connectedSlots.
            Assert.Equal(("spiaConnessa", "spiaConnessa", "jackplug"), (Light(wrong), Light(target), target.jackIn.clip.name));
            Assert.Empty(game.connectedSlots);
            // Clicking the slot pulls the wrong jack out and sends it home.
            Click(target);
            Assert.Equal(start, wrong.transform.position);
            Assert.True(wrong.GetComponent<Collider>().enabled);
            // The slot falls back to accesa only if it is the one ringing, which the first case
            // can hit when the ids match.
            Assert.Equal(("spiaAccesa", target.isRing ? "spiaAccesa" : "spiaSpenta", "jackunplug"),
                (Light(wrong), Light(target), target.jackIn.clip.name));
        }
        Drag(jack, slot);
        Assert.Equal(new[] { slot }, game.connectedSlots);
        // A correct jack stays plugged when its slot is clicked.
        Click(slot);
        Assert.Equal(slot.transform.position, jack.transform.position);
        Assert.Equal(("spiaConnessa", "spiaConnessa"), (Light(jack), Light(slot)));
    }

    [Fact]
    public void BothRingingJacksInTheirSlotsConnectTheCall()
    {
        StartGame();
        Connect();
        Assert.False(game.suoneria.isPlaying);
        // Once both sides are in, every connected slot and exactly two jacks show the in-use lamp,
        // and the first line of dialogue appears.
        Assert.All(game.connectedSlots, s => Assert.Equal("spiaInUso", Light(s)));
        Assert.Equal(2, game.lJacks.Concat(game.rJacks).Count(j => Light(j) == "spiaInUso"));
        Assert.Equal(game.dialoghi[0].testo, game.testoNpc.text);
    }

    [Fact]
    public void TheDialogueShowsEachSpeakerUntilAStopLineEndsTheCall()
    {
        StartGame();
        Vector3[] home = game.lJacks.Concat(game.rJacks).Select(j => j.transform.position).ToArray();
        Connect();
        Assert.Equal("personaggio2,-,-,- npc 'Hello? Put me through to the doctor, please.' player ''", Screen());
        // 2.1 s is 63 frames, just past the delay of 2 that each line waits.
        Run("wait 2.1");
        Assert.Equal("-,personaggio3,-,- npc 'Doctor's office, how can I help?' player ''", Screen());
        Run("wait 2.1");
        Assert.Equal("-,-,-,personaggio0 npc '' player 'You're connected, go ahead.'", Screen());
        Run("wait 2.1");
        JackManager[] jacks = game.lJacks.Concat(game.rJacks).ToArray();
        // After the stop line every jack is off, has slotDest −1 and is back at its starting
        // place, and every slot lamp is off.
        Assert.All(jacks, j => Assert.Equal(("spiaSpenta", -1), (Light(j), j.slotDest)));
        Assert.Equal(home, jacks.Select(j => j.transform.position));
        Assert.All(game.lSlots.Concat(game.rSlots), s => Assert.Equal("spiaSpenta", Light(s)));
        Assert.Equal("-,-,-,- npc '' player ''", Screen());
        // The next call rings a second later, with the screen still clear until it is connected,
        // and its dialogue goes on from the line after the stop.
        Connect();
        // The second call opens with entry 3 of dialoghi, whose speaker 1 appears in the main
        // portrait, with its text in the player's box.
        Assert.Equal("-,-,personaggio1,- npc '' player 'Switchboard. Who do you want, caller?'", Screen());
    }
}
