/*
 * Checks the Roller and CritDamage action blocks by running short step sequences and reading what
 * they leave in the processor's shared storage. Roller tests use dice thrown at random, so they
 * assert ranges and relations between stored values, and a last step that stores a value shows the
 * sequence went on past the roll. CritDamage tests first feed a fixed roll straight into the dice
 * result interpreter under the RollResult prefix, so their expected strings and totals are exact.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static ZenraTec.Tests.Game;

namespace ZenraTec.Tests
{
    public class RollerTests
    {
        [Fact]
        public void RollDiceNormalTotalsTheDiceAndTheModifierAndTheSequenceGoesOn()
        {
            Run(Step("Roller.Initialize"), Step("Roller.RollDice", "Formula", "Hit:1D20+3"), Step("Range.GetRange", "Storage", "AfterHit"));

            int die = (int)Stored("RollResult.Hit.Die01");
            Assert.InRange(die, 1, 20);
            // Expects Total to be the die plus the modifier, e.g. a die of 14 gives 17.
            Assert.Equal(die + 3, Stored("RollResult.Hit.Total"));
            Assert.Equal("1D20+3", Stored("RollResult.Hit.Formula"));
            Assert.Equal(5f, Stored("AfterHit"));
        }

        [Fact]
        public void ARollThatSettlesBeforeTheDelayEndsLetsTheSequenceGoOn()
        {
            // The dice settle a second after they are thrown
            Run(Step("Roller.Initialize"), Step("Roller.RollDice", "Formula", "Hit:1D20", "Delay", "2"), Step("Roller.RollReactionDice", "Formula", "1D4", "Delay", "2"), Step("Range.GetRange", "Storage", "AfterRolls"));

            // An unnamed reaction formula is stored under an empty name, hence the double dot in
            // RollResult..Total.
            Assert.InRange((int)Stored("RollResult.Hit.Total"), 1, 20);
            Assert.InRange((int)Stored("RollResult..Total"), 1, 4);
            Assert.Equal(5f, Stored("AfterRolls"));
        }

        [Fact]
        public void RollDiceWithAdvantageKeepsTheLargerHalfAndStoresBothUnderRollComplete()
        {
            Run(Step("Roller.Initialize"), Step("Roller.RollDice", "Formula", "Adv:1D20+2", "Method", "adv"));

            // With advantage the one die becomes two: both raw results stay under RollComplete,
            // and RollResult keeps only the larger as Die01, e.g. 7 and 15 give Die01 15 and Total
            // 17.
            int first = (int)Stored("RollComplete.Adv.Die01"), second = (int)Stored("RollComplete.Adv.Die02");
            Assert.Equal(Math.Max(first, second), Stored("RollResult.Adv.Die01"));
            Assert.Null(Stored("RollResult.Adv.Die02"));
            Assert.Equal(Math.Max(first, second) + 2, Stored("RollResult.Adv.Total"));
        }

        [Fact]
        public void RollDiceWithTheToggleOnDisadvantageKeepsTheSmallerHalf()
        {
            // One frame first, so the dialog's icons are drawn before the click looks for them.
            Engine.RunFrame();
            Click("Dis");
            // {RollMode} is a storage reference, so the method comes from the toggle just clicked.
            Run(Step("Roller.Initialize"), Step("Roller.RollDice", "Formula", "Dis:1D20", "Method", "{RollMode}"));
            // Puts the toggle back to normal, since storage is static and outlives this test.
            Click("Nor");

            int first = (int)Stored("RollComplete.Dis.Die01"), second = (int)Stored("RollComplete.Dis.Die02");
            Assert.Equal(Math.Min(first, second), Stored("RollResult.Dis.Die01"));
            // A formula written without a modifier is stored with +0.
            Assert.Equal("1D20+0", Stored("RollResult.Dis.Formula"));
        }

        [Fact]
        public void RollReactionDiceDoublesAFormulaWithoutAName()
        {
            // The method is expected to match regardless of case, so ADV works as adv.
            Run(Step("Roller.Initialize"), Step("Roller.RollReactionDice", "Formula", "1D6-1", "Method", "ADV"));

            int first = (int)Stored("RollComplete..Die01"), second = (int)Stored("RollComplete..Die02");
            // E.g. dice of 2 and 6 keep 6, and 6 - 1 gives a Total of 5.
            Assert.Equal(Math.Max(first, second) - 1, Stored("RollResult..Total"));
            Assert.Equal("1D6-1", Stored("RollResult..Formula"));
        }

        [Fact]
        public void ARollThatIsNotThePluginsReachesTheGame()
        {
            Run(Step("Roller.Initialize"));
            // Debug.Log writes to the console, so the log is caught by swapping Console.Out, and
            // the finally block puts it back even if a call throws.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                LocalConnectionManager.ProcessTaleSpireUrl("talespire://dice/Fireball:8D6");
                // 60 frames of 0.02 seconds give 1.2 seconds of game clock, past the second the
                // dice take to settle.
                for (int frame = 0; frame < 60; frame++)
                {
                    Engine.RunFrame();
                }
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Roll Result Detected", log.ToString());
            // The game's own display still runs: 8 results on a D6 print as 8D6.
            Assert.Contains("Dice: Fireball rolled 8D6", log.ToString());
            // A roll the plug-in did not request leaves nothing under RollResult.
            Assert.Null(Stored("RollResult.Fireball"));
        }
    }

    public class CritDamageTests
    {
        // A natural 12 to hit, and a damage roll of 2D5+2 showing 3 and 5
        private static void StoreRolls()
        {
            Interpret("Hit", "D20", 0, 12);
            Interpret("Damage", "D5", 2, 3, 5);
        }

        private static void Interpret(string name, string resource, int modifier, params short[] results)
        {
            DiceManager.DiceResultData die = new DiceManager.DiceResultData() { Resource = resource, Results = results, DiceOperator = DiceManager.DiceOperator.Plus, Modifier = modifier };
            DiceManager.DiceRollResultData roll = new DiceManager.DiceRollResultData() { GroupResults = new[] { new DiceManager.DiceGroupResultData() { Name = name, Dice = new[] { die } } } };
            Roller.PatchRPCDiceResults.DiceResultInterpreter(roll, "RollResult");
        }

        /// <summary>
        /// Range 1 makes the natural 12 a crit. Each case keeps 3,5 and adds or changes dice, e.g.
        /// AddMeanDice adds two D5 means of 3 for 3+5+3+3+2 = 16, and MakeDiceMax raises both dice
        /// to 5 for 5+5+2 = 12.
        /// </summary>
        [Theory]
        [InlineData("CritDamage.DoubleDiceValue", "3,5,3,5+2", 18)]
        [InlineData("CritDamage.AddMaxDice", "3,5,5,5+2", 20)]
        [InlineData("CritDamage.AddMeanDice", "3,5,3,3+2", 16)]
        [InlineData("CritDamage.MakeDiceMax", "5,5+2", 12)]
        [InlineData("CritDamage.DoubleModifier", "3,5+4", 12)]
        public void ACritChangesTheDamageRoll(string block, string expanded, int total)
        {
            StoreRolls();
            Run(Step(block, "Attack", "Hit", "Damage", "Damage", "Range", "1"));

            Assert.Equal(expanded, Stored("RollResult.Damage.Expanded"));
            Assert.Equal(total, Stored("RollResult.Damage.Total"));
        }

        [Fact]
        public void DoubleDiceAddsOneNewDieForEachDieRolled()
        {
            StoreRolls();
            Run(Step("CritDamage.DoubleDice", "Attack", "Hit", "Damage", "Damage", "Range", "1"));

            // Die01 to Die04: the two dice shown, then one new D5 for each of them.
            int[] dice = Enumerable.Range(1, 4).Select(index => (int)Stored("RollResult.Damage.Die0" + index)).ToArray();
            Assert.Equal(new[] { 3, 5 }, dice.Take(2));
            Assert.All(dice.Skip(2), die => Assert.InRange(die, 1, 5));
            Assert.Equal(dice.Sum() + 2, Stored("RollResult.Damage.Total"));
        }

        [Fact]
        public void NoCritLeavesTheDamageRollAlone()
        {
            StoreRolls();
            // With Range 21 the natural 12 is below the crit range, so Expanded and Total stay
            // 3,5+2 and 10.
            Run(Step("CritDamage.DoubleDiceValue", "Attack", "Hit", "Damage", "Damage", "Range", "21"));

            Assert.Equal("3,5+2", Stored("RollResult.Damage.Expanded"));
            Assert.Equal(10, Stored("RollResult.Damage.Total"));
        }
    }
}
