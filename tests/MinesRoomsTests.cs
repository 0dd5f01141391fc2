using System;
using System.Linq;
using Chasm;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.WorldFlowJobsTests;

namespace Tests
{
    /// <summary>
    /// The Mines' side rooms of the shipped world, walked as a player goes through them.
    /// </summary>
    [Collection("Chasm statics")]
    public class MinesRoomsTests : IDisposable
    {
        // The world flow's set-up (settings, content, Database, menus) and its clean-up.
        readonly WorldFlowJobsTests m_flow = new WorldFlowJobsTests();

        public void Dispose()
        {
            m_flow.Dispose();
        }

        static RoomInstance Room { get { return GlobalShare.World.CurrentRoom; } }

        static void WalkRightWhileIn(int room, float seconds)
        {
            for (float t = 0; t < seconds && Room.Id == room; t += 0.1f)
                Run(0.1f, Keys.Right);
        }

        [Fact]
        public void TheTownPadLeadsThroughTheTrapsAndTheLeversGateToTheWendigosSealedRoom()
        {
            var player = InWorld();
            StandAt(Room.GetPropById(902).Bounds.Center.X);
            Press(Keys.Up);
            Run(6f);
            Assert.Equal(28, Room.Id);
            var hp = player.HPCurrent;
            StandAt(Room.GetFirstProp<SpikePlate>().Position.X + 8);
            Run(0.5f);
            Assert.True(player.HPCurrent < hp);

            player.PositionF = new Vector2(740, player.PositionF.Y);
            WalkRightWhileIn(28, 3f);
            Assert.Equal(29, Room.Id);
            var gate = (VerticalDoor)Room.GetPropById(921);
            WalkRightWhileIn(29, 4f);
            Assert.True(player.PositionF.X < gate.Bounds.Left);
            // The lever's room script raises the gate; the plate raises the next one.
            StandAt(Room.GetPropById(920).Bounds.Center.X);
            Press(Keys.Up);
            Run(3f);
            Assert.True(gate.IsOpen);
            WalkRightWhileIn(29, 10f);
            Assert.Equal(30, Room.Id);

            // Past the trigger the gate seals the Wendigo's room.
            WalkRightWhileIn(30, 2f);
            Run(1f);
            var boss = GlobalShare.CurrentBoss;
            Assert.True(boss.Active);
            for (int i = 0; i < 30; i++)
                Run(0.1f, Keys.Left);
            Assert.Equal(30, Room.Id);
            var seal = Room.GetFirstProp<VerticalDoor>();
            Assert.True(player.PositionF.X > seal.Bounds.Right);

            // Beaten without a hit taken: the prize chest stands where the player opens it, and the
            // gate opens once the elixir is taken.
            player.Stats.DamageTaken = boss.PlayerStartingDamage;
            boss.Hit(new DamageInfo(player, 9999, DamageType.Cut, boss.Position));
            Run(10f);
            var chest = ((BossRoom)Room.RoomBehavior).BossDropTreasureChest;
            StandAt(chest.Bounds.Center.X);
            Press(Keys.Up);
            Run(2f);
            Assert.True(player.IsItemOwned("sword_long"));
            Assert.False(seal.IsOpen);
            StandAt(150);
            WalkRightWhileIn(30, 3f);
            Run(2f);
            Assert.True(seal.IsOpen);
        }
    }
}
