// Stand-in for the game (TaleSpire): the campaign's stat names, the board and its creatures,
// and the dice: a dice URL is rolled here, and the roll reaches DiceManager.RPC_DiceResult one
// second of game clock later, as the game's network hands it in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using UnityEngine;

namespace Bounce.Unmanaged
{
    public readonly record struct CreatureGuid(Guid Value);

    /// <summary>
    /// Reads and writes the game's binary data; a dice roll is written as its groups, each with its
    /// name and its dice (resource, results, operator and modifier).
    /// </summary>
    public static class BinaryIO
    {
        public static T FromByteArray<T>(byte[] data, Func<BinaryReader, T> read)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                return read(reader);
            }
        }

        public static byte[] ToByteArray(Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                write(writer);
            }
            return stream.ToArray();
        }

        public static DiceManager.DiceRollResultData ReadDiceRollResultData(this BinaryReader reader)
        {
            DiceManager.DiceGroupResultData[] groups = new DiceManager.DiceGroupResultData[reader.ReadInt32()];
            for (int g = 0; g < groups.Length; g++)
            {
                groups[g] = new DiceManager.DiceGroupResultData() { Name = reader.ReadString(), Dice = new DiceManager.DiceResultData[reader.ReadInt32()] };
                for (int d = 0; d < groups[g].Dice.Length; d++)
                {
                    DiceManager.DiceResultData die = new DiceManager.DiceResultData() { Resource = reader.ReadString(), Results = new short[reader.ReadInt32()] };
                    for (int r = 0; r < die.Results.Length; r++) { die.Results[r] = reader.ReadInt16(); }
                    die.DiceOperator = (DiceManager.DiceOperator)reader.ReadByte();
                    die.Modifier = reader.ReadInt32();
                    groups[g].Dice[d] = die;
                }
            }
            return new DiceManager.DiceRollResultData() { GroupResults = groups };
        }

        public static void WriteDiceRollResultData(this BinaryWriter writer, DiceManager.DiceRollResultData roll)
        {
            writer.Write(roll.GroupResults.Length);
            foreach (DiceManager.DiceGroupResultData group in roll.GroupResults)
            {
                writer.Write(group.Name);
                writer.Write(group.Dice.Length);
                foreach (DiceManager.DiceResultData die in group.Dice)
                {
                    writer.Write(die.Resource);
                    writer.Write(die.Results.Length);
                    foreach (short result in die.Results) { writer.Write(result); }
                    writer.Write((byte)die.DiceOperator);
                    writer.Write(die.Modifier);
                }
            }
        }
    }
}

namespace Bounce.TaleSpire.AssetManagement
{
    public struct CreatureStat
    {
        public CreatureStat(float value, float max)
        {
            Value = value;
            Max = max;
        }

        public float Value { get; }
        public float Max { get; }
    }
}

public class CreatureBoardAsset
{
    // HP at 0, then the campaign's stats in the order of CampaignSessionManager.StatNames
    private readonly CreatureStat[] stats;

    public CreatureBoardAsset(Vector3 position, CreatureStat hp, params CreatureStat[] stats)
    {
        CorrectPos = position;
        this.stats = new[] { hp }.Concat(stats).ToArray();
    }

    public CreatureGuid CreatureId { get; } = new CreatureGuid(Guid.NewGuid());
    public Vector3 CorrectPos { get; }

    /// <summary>
    /// -1 is HP, 0 and up the campaign's stats.
    /// </summary>
    public CreatureStat GetStatByIndex(int index)
    {
        return stats[index + 1];
    }

    internal void SetStatByIndex(CreatureStat stat, int index)
    {
        stats[index + 1] = stat;
    }
}

public static class CampaignSessionManager
{
    public static string[] StatNames = new string[0];
}

public static class BoardSessionManager
{
    public static bool InBoard;
    public static readonly List<CreatureBoardAsset> Creatures = new List<CreatureBoardAsset>();
}

public static class CreatureManager
{
    public static void SetCreatureStatByIndex(CreatureGuid creatureId, CreatureStat stat, int index)
    {
        BoardSessionManager.Creatures.First(creature => creature.CreatureId == creatureId).SetStatByIndex(stat, index);
    }
}

/// <summary>
/// Empty here, unlike Photon's PhotonMessageInfo, which carries the sender and the send time of the
/// call.
/// </summary>
public struct PhotonMessageInfo
{
}

public class DiceManager : MonoBehaviour
{
    public class DiceRollResultData
    {
        public DiceGroupResultData[] GroupResults;
    }

    public class DiceGroupResultData
    {
        public string Name;
        public DiceResultData[] Dice;
    }

    public class DiceResultData
    {
        public string Resource;
        public short[] Results;
        public DiceManager.DiceOperator DiceOperator;
        public int Modifier;
    }

    public enum DiceOperator
    {
        Plus,
        Minus
    }

    /// <summary>
    /// The game's own showing of a roll that the network hands in.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_DiceResult(bool isGmOnly, byte[] diceListData, PhotonMessageInfo msgInfo)
    {
        DiceRollResultData roll = BinaryIO.FromByteArray(diceListData, reader => reader.ReadDiceRollResultData());
        foreach (DiceGroupResultData group in roll.GroupResults)
        {
            foreach (DiceResultData die in group.Dice)
            {
                Debug.Log("Dice: " + group.Name + " rolled " + die.Results.Length + die.Resource + ": " + string.Join(",", die.Results) + (die.DiceOperator == DiceOperator.Plus ? "+" : "-") + die.Modifier);
            }
        }
    }
}

public static class LocalConnectionManager
{
    private static readonly System.Random random = new System.Random();
    private static DiceManager diceManager;

    /// <summary>
    /// Rolls talespire://dice/name:countDsides with an optional +modifier or -modifier. The group is
    /// named by all that stands before the count, less the ':' between them.
    /// </summary>
    public static void ProcessTaleSpireUrl(string url)
    {
        Match dice = Regex.Match(url, @"^talespire://dice/(.*?):?(\d+)D(\d+)([+-]\d+)?$");
        if (!dice.Success)
        {
            Debug.Log("Dice: Cannot read " + url);
            return;
        }
        int sides = int.Parse(dice.Groups[3].Value);
        int modifier = dice.Groups[4].Success ? int.Parse(dice.Groups[4].Value) : 0;
        DiceManager.DiceResultData die = new DiceManager.DiceResultData()
        {
            Resource = "D" + sides,
            Results = Enumerable.Range(0, int.Parse(dice.Groups[2].Value)).Select(_ => (short)random.Next(1, sides + 1)).ToArray(),
            DiceOperator = modifier < 0 ? DiceManager.DiceOperator.Minus : DiceManager.DiceOperator.Plus,
            Modifier = Math.Abs(modifier)
        };
        DiceManager.DiceRollResultData roll = new DiceManager.DiceRollResultData() { GroupResults = new[] { new DiceManager.DiceGroupResultData() { Name = dice.Groups[1].Value, Dice = new[] { die } } } };
        if (diceManager == null) { diceManager = new DiceManager(); }
        diceManager.StartCoroutine(Settle(BinaryIO.ToByteArray(writer => writer.WriteDiceRollResultData(roll))));
    }

    // The dice settle on the table a second after they are thrown
    private static IEnumerator Settle(byte[] diceListData)
    {
        yield return new WaitForSeconds(1f);
        diceManager.RPC_DiceResult(false, diceListData, new PhotonMessageInfo());
    }
}
