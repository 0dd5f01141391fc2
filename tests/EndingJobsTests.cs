using System;
using System.Linq;
using Chasm;
using Chasm.Gameplay;
using Chasm.Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.WorldFlowJobsTests;

namespace Tests
{
    /// <summary>
    /// The game's ending as the game starts it: Ulak's death in his room of the shipped world, the
    /// surface and the outpost's courtyard scenes, then the credits.
    /// </summary>
    [Collection("Chasm statics")]
    public class EndingJobsTests : IDisposable
    {
        // The world flow's set-up (settings, content, Database, menus) and its clean-up.
        readonly WorldFlowJobsTests m_flow = new WorldFlowJobsTests();

        public void Dispose()
        {
            m_flow.Dispose();
        }

        [Fact]
        public void UlaksDeathInHisRoomLeadsIntoTheEnding()
        {
            var player = InWorld();
            // The Wendigo's room's door leads down to Ulak once the Wendigo is beaten; walking in wakes him.
            GlobalShare.World.ChangeRoomImmediate(GlobalShare.World.OverWorldManager.RoomInstances[30], new Vector2(344, 160));
            Run(1f);
            Press(Keys.Up);
            Run(2f);
            Assert.Equal(30, GlobalShare.World.CurrentRoom.Id);
            GlobalShare.WorldSaveState.SetVarible("wendigo_beaten", true);
            Press(Keys.Up);
            Run(2f);
            Assert.Equal(32, GlobalShare.World.CurrentRoom.Id);
            StandAt(150);
            Run(10f);
            var ulak = Assert.IsType<Ulak>(GlobalShare.CurrentBoss);
            Assert.True(ulak.IntroFinished);

            ulak.Hit(new DamageInfo(player, 9999, DamageType.Cut, ulak.Position));
            // His head sinks, falling rocks knock the player out, the watcher's light, then the fade.
            for (int i = 0; i < 120 && !GlobalShare.World.IsEnding; i++)
                Run(1f);
            Assert.True(GlobalShare.World.IsEnding);
            Assert.Equal(1, GlobalShare.UserInfo.GetStat(GlobalShare.WorldSaveState.Difficulty + "GamesWon"));

            // The surface scene, then the courtyard's; the talk key moves the ending's pair on.
            Press(Keys.Z);
            Assert.Equal("surfaceending", GlobalShare.World.CurrentRoom.Template.Name);
            Assert.Equal(MovementState.EndingLay, GlobalShare.LocalPlayer.Movement);
            for (int i = 0; i < 3600 && !(GlobalShare.Menus.Menus.LastOrDefault() is CreditsScreen); i++)
                Press(Keys.Z);
            Assert.Equal("outpost_courtyard_end", GlobalShare.World.CurrentRoom.Template.Name);
            Assert.IsType<CreditsScreen>(GlobalShare.Menus.Menus.Last());
            Assert.False(GlobalShare.World.IsEnding);
        }
    }
}
