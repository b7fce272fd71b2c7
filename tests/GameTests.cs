using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static GameManager StartGame()
    {
        Player.Boot();
        Assert.True(Player.Run("start"));
        return GameManager.GM;
    }

    [Fact]
    public void ACallRingsOneJackAndSlotOnEachSide()
    {
        GameManager game = StartGame();
        Player.Run("wait 2");

        Assert.True(game.suoneria.isPlaying);
        foreach (var (slots, jacks) in new[] { (game.lSlots, game.lJacks), (game.rSlots, game.rJacks) })
        {
            JackManager jack = Assert.Single(jacks, j => j.isRing);
            SlotManager slot = Assert.Single(slots, s => s.isRing);
            Assert.Equal(slot.id, jack.slotDest);
            Assert.Equal("spiaAccesa", jack.jackSpiaRenderer.material.name);
            Assert.Equal("spiaAccesa", slot.slotSpiaRenderer.material.name);
        }
    }
}
