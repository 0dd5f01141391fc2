/*
 * Builds the arcade overworld in a fixed order: preloads sounds and enemies, loads room templates,
 * creates room instances while passing progress on, then swaps in an empty template dictionary,
 * logs the elapsed seconds and builds texture slices.
 */
using System;
using System.Collections.Generic;
using Chasm.Gameplay.OverWorld;

namespace Chasm.Gameplay
{
    public class ArcadeOW : OverWorldManager
    {
        protected override void BuildWorldWork(bool loadSaveData, Action<string, int> progress)
        {
            DateTime currentTime = DateTime.Now;

            SoundHelper.PreLoadSounds();

            GlobalShare.World.SpawnManager.LoadEnemies();

            this.LoadTemplates(true);

            this.CreateInstances(progress);

            Loader.Templates = new Dictionary<string, RoomTemplate>();

            Console.WriteLine("total Time:{0} Seconds", DateTime.Now.Subtract(currentTime).TotalSeconds);
            Database.BuildTextureSlices();
        }
    }
}
