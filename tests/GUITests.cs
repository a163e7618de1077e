/*
 * Drives the static processor through the Game helpers: a test queues steps, runs frames until a
 * state is reached, then checks what was drawn, found by y position or icon name, or what storage
 * holds.
 */
using ActionBlocks;
using UnityEngine;
using Xunit;
using static ZenraTec.Tests.Game;

namespace ZenraTec.Tests
{
    public class GUITests
    {
        [Fact]
        public void ReactionToolbarShowsTheProcessorState()
        {
            Run(Step("Range.GetRange"));

            Assert.Equal("State: Completed", Drawn(30));
        }

        [Fact]
        public void StatusLineShowsTheSequenceAndItsStep()
        {
            Start(Step("Range.GetRange"), Step("Range.GetRange"));
            // After one frame the sequence is still at the first of its two steps.
            Engine.RunFrame();

            Assert.Equal("State: Running, Sequence: Test, Step: 1/2 Range.GetRange", Drawn(1040));
            // Runs the sequence to its end so the shared processor is not left running.
            RunFrames(() => ActionBlocksProcessor.GetProcessorState() == ProcessorState.Completed);
        }

        [Fact]
        public void RollModeToggleStartsNormalAndAClickChangesTheSetting()
        {
            Engine.RunFrame();
            Assert.Equal("NOR", Stored("RollMode"));
            Assert.Contains(GUI.Drawn, drawn => drawn.content == "GUIAdvDisToggleContent.Nor.On.png");

            // Click hits the icon centre and runs a frame itself, so two frames pass before the
            // checks.
            Click("Adv");
            Engine.RunFrame();
            Assert.Equal("ADV", Stored("RollMode"));
            Assert.Contains(GUI.Drawn, drawn => drawn.content == "GUIAdvDisToggleContent.Adv.On.png");
            Assert.Contains(GUI.Drawn, drawn => drawn.content == "GUIAdvDisToggleContent.Nor.Off.png");

            // Returns the shared stored RollMode to Nor.
            Click("Nor");
        }
    }

    public class ProcessorTests
    {
        [Fact]
        public void AStoredReferenceIsReplacedAndAnUnknownOneStaysAsWritten()
        {
            ActionBlocksProcessor.Storage.Store("Reference", 7);

            // The stored key becomes 7, while a reference to a missing key keeps its braces.
            Assert.Equal("7/{Reference.Unknown}", ActionBlocksProcessor.ReplaceStorageReferences("{Reference}/{Reference.Unknown}", null, null));
        }

        [Fact]
        public void ClearBranchRemovesTheKeyAndTheKeysBelowItButNotItsNeighbour()
        {
            ActionBlocksProcessor.Storage.Store("Branch", 1);
            ActionBlocksProcessor.Storage.Store("Branch.Total", 2);
            ActionBlocksProcessor.Storage.Store("BranchX", 3);

            // Only keys that continue Branch with a dot count as below it; BranchX merely shares
            // the prefix.
            ActionBlocksProcessor.Storage.ClearBranch("Branch");

            Assert.Null(Stored("Branch"));
            Assert.Null(Stored("Branch.Total"));
            Assert.Equal(3, Stored("BranchX"));
        }

        [Fact]
        public void ABlockNameThatNoBlockHasEndsTheSequence()
        {
            // The unknown block ends the run before the second step can store anything.
            Run(Step("Storage.NoSuchBlock"), Step("Range.GetRange", "Storage", "AfterUnknown"));

            Assert.Null(Stored("AfterUnknown"));
        }

        [Fact]
        public void TheProcessorWaitsAtRollRequestedUntilTheRollComesIn()
        {
            Start(Step("Roller.Initialize"), Step("Roller.RollDice", "Formula", "Wait:1D20"), Step("Range.GetRange", "Storage", "AfterWait"));
            RunFrames(() => ActionBlocksProcessor.GetProcessorState() == ProcessorState.RollRequested);
            // Ten more frames do not move it on; it holds until the roll result arrives.
            for (int frame = 0; frame < 10; frame++)
            {
                Engine.RunFrame();
            }

            Assert.Equal(ProcessorState.RollRequested, ActionBlocksProcessor.GetProcessorState());
            Assert.Null(Stored("AfterWait"));
            RunFrames(() => ActionBlocksProcessor.GetProcessorState() == ProcessorState.Completed);
            Assert.NotNull(Stored("RollResult.Wait.Total"));
            // 5 is the creatures' distance, stored by the third step only after the roll.
            Assert.Equal(5f, Stored("AfterWait"));
        }
    }
}
