/*
 * Checks the Storage and Range blocks on the two creatures Start places, with stats read back by
 * index: -1 for HP, then 0 to 3 for Str, Dex, Con and Dmg.
 */
using Xunit;
using static ZenraTec.Tests.Game;

namespace ZenraTec.Tests
{
    public class StorageTests
    {
        [Fact]
        public void GetInstigatorStatStoresANamedStatAndItsMax()
        {
            // The lowercase str still matches the campaign's Str stat, and the max goes under the
            // key plus .Max.
            Run(Step("Storage.GetInstigatorStat", "Stat", "str", "Storage", "Strength"));

            Assert.Equal(16f, Stored("Strength"));
            Assert.Equal(18f, Stored("Strength.Max"));
        }

        [Fact]
        public void GetVictimStatStoresHPUnderTheDefaultKey()
        {
            Run(Step("Storage.GetVictimStat", "Stat", "HP"));

            Assert.Equal(9f, Stored("Stat"));
            Assert.Equal(12f, Stored("Stat.Max"));
        }

        [Fact]
        public void SetInstigatorStatTakesValueAndMaxFromStorage()
        {
            // Life holds 9 and Life.Max 12, so the references resolve to 9/12 for Dmg at index 3.
            Run(Step("Storage.GetVictimStat", "Stat", "HP", "Storage", "Life"),
                Step("Storage.SetInstigatorStat", "Stat", "Dmg", "Storage", "{Life}/{Life.Max}"));

            Assert.Equal("9/12", Stat(Instigator, 3));
        }

        [Fact]
        public void SetVictimStatSetsValueAndMaxFromOneNumber()
        {
            Run(Step("Storage.SetVictimStat", "Stat", "HP", "Storage", "5"));

            Assert.Equal("5/5", Stat(Victim, -1));
        }

        [Fact]
        public void AStepWithoutItsParametersChangesNothingAndTheSequenceGoesOn()
        {
            // The first step has no storage value and the second no stat, so neither acts, yet
            // GetRange still stores 5.
            Run(Step("Storage.SetVictimStat", "Stat", "Con"),
                Step("Storage.GetInstigatorStat", "Storage", "Unread"),
                Step("Range.GetRange", "Storage", "AfterMissing"));

            Assert.Equal("8/11", Stat(Victim, 2));
            Assert.Null(Stored("Unread"));
            Assert.Equal(5f, Stored("AfterMissing"));
        }
    }

    public class RangeTests
    {
        [Fact]
        public void GetRangeStoresTheDistanceBetweenTheCreatures()
        {
            // The creatures stand 3 and 4 apart on two axes, so the range is sqrt(9 + 16) = 5.
            Run(Step("Range.GetRange", "Storage", "Distance"),
                Step("Storage.SetVictimStat", "Stat", "Con", "Storage", "{Distance}"));

            Assert.Equal(5f, Stored("Distance"));
            Assert.Equal("5/5", Stat(Victim, 2));
        }
    }
}
