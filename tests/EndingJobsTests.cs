using System;
using System.Linq;
using Chasm;
using Chasm.Gameplay;
using Chasm.Menus;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.WorldFlowJobsTests;

namespace Tests
{
    /// <summary>
    /// The game's ending as the game starts it: the surface and the outpost's courtyard scenes of
    /// the shipped world, then the credits.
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

        /// <summary>
        /// Frames with the talk key pressed (the ending's pair speak) until the credits show.
        /// </summary>
        static void PlayToTheCredits()
        {
            for (int i = 0; i < 3600 && !(GlobalShare.Menus.Menus.LastOrDefault() is CreditsScreen); i++)
                Press(Keys.Z);
            Assert.Equal("outpost_courtyard_end", GlobalShare.World.CurrentRoom.Template.Name);
            Assert.IsType<CreditsScreen>(GlobalShare.Menus.Menus.Last());
            Assert.False(GlobalShare.World.IsEnding);
        }

        [Fact]
        public void TheEndingPlaysTheSurfaceAndTheCourtyardThenTheCredits()
        {
            InWorld();
            GlobalShare.World.StartGameEnding();
            Press(Keys.Z);
            Assert.Equal("surfaceending", GlobalShare.World.CurrentRoom.Template.Name);
            Assert.Equal(MovementState.EndingLay, GlobalShare.LocalPlayer.Movement);
            PlayToTheCredits();
        }
    }
}
