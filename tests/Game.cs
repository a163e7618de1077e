using System;
using System.Collections.Generic;
using System.Linq;
using ActionBlocks;
using Bounce.TaleSpire.AssetManagement;
using UnityEngine;
using Xunit;

// Everything here is static, as in the game: one plug-in and one storage, one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenraTec.Tests
{
    /// <summary>
    /// The host's part for the tests: the campaign, the plug-in loaded once and its frames run, and
    /// two new creatures on the board for each sequence.
    /// </summary>
    internal static class Game
    {
        internal static CreatureBoardAsset Instigator;
        internal static CreatureBoardAsset Victim;

        static Game()
        {
            CampaignSessionManager.StatNames = new[] { "Str", "Dex", "Con", "Dmg" };
            BoardSessionManager.InBoard = true;
            new ActionBlocksProcessor();
            Engine.RunFrame();
        }

        internal static Dictionary<string, object> Step(string block, params string[] parameters)
        {
            Dictionary<string, object> step = new Dictionary<string, object>() { { "Block", block } };
            for (int i = 0; i < parameters.Length; i += 2)
            {
                step.Add(parameters[i], parameters[i + 1]);
            }
            return step;
        }

        internal static void Start(params Dictionary<string, object>[] steps)
        {
            BoardSessionManager.Creatures.Clear();
            Instigator = new CreatureBoardAsset(new Vector3(0, 0, 0), new CreatureStat(25, 30), new CreatureStat(16, 18), new CreatureStat(14, 14), new CreatureStat(12, 15), new CreatureStat(0, 0));
            Victim = new CreatureBoardAsset(new Vector3(3, 0, 4), new CreatureStat(9, 12), new CreatureStat(10, 10), new CreatureStat(13, 13), new CreatureStat(8, 11), new CreatureStat(0, 0));
            BoardSessionManager.Creatures.AddRange(new[] { Instigator, Victim });
            ActionBlocksProcessor.Execute("Test", steps.ToList(), Instigator, Victim);
        }

        /// <summary>
        /// Runs frames until the condition holds, a minute of game clock at most.
        /// </summary>
        internal static void RunFrames(Func<bool> until)
        {
            for (int frame = 0; frame < 3000 && !until(); frame++)
            {
                Engine.RunFrame();
            }
            Assert.True(until());
        }

        internal static void Run(params Dictionary<string, object>[] steps)
        {
            Start(steps);
            RunFrames(() => ActionBlocksProcessor.GetProcessorState() == ProcessorState.Completed);
        }

        internal static object Stored(string key)
        {
            return ActionBlocksProcessor.Storage.Retrieve(key);
        }

        internal static string Stat(CreatureBoardAsset creature, int index)
        {
            return creature.GetStatByIndex(index).Value + "/" + creature.GetStatByIndex(index).Max;
        }

        internal static string Drawn(float y)
        {
            return GUI.Drawn.First(drawn => drawn.rect.y == y).content;
        }

        /// <summary>
        /// Clicks the roll-mode icon of the mode ("Adv", "Nor" or "Dis"), as a user does.
        /// </summary>
        internal static void Click(string mode)
        {
            Rect icon = GUI.Drawn.First(drawn => drawn.content.Contains("." + mode + ".")).rect;
            GUI.QueueClick(icon.x + icon.width / 2, icon.y + icon.height / 2);
            Engine.RunFrame();
        }
    }
}
