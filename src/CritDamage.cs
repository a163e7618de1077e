/*
 * Six action blocks adjust a stored damage roll when an earlier attack roll counts as a critical
 * hit. Each block reads the attack's first die from ActionBlocksProcessor.Storage under
 * "RollResult.<Attack>.Die01" and compares it with the Range parameter, which defaults to 20. On a
 * hit it loads the DiceRollResultData stored under "RollResult.<Damage>" and rewrites each die
 * entry's Results array or Modifier through reflection. It then clears that storage branch and
 * hands the altered roll back to the interpreter for storing. The attack and damage rolls must
 * already be stored when a block runs, and each block ends by waiting Delay seconds and setting
 * the processor to Running.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ActionBlocks;
using static DiceManager;
using Bounce.TaleSpire.AssetManagement;

namespace ZenraTec
{

    public class CritDamage
    {
        /// <summary>
        /// A single static generator shared by all block instances; only DoubleDice draws from it,
        /// to roll the extra dice.
        /// </summary>
        private static System.Random random = new System.Random();

        /// <summary>
        /// Duplicates every existing die result, so the dice total doubles while the modifier is
        /// untouched; for example, results [3,5] become [3,5,3,5], so the dice add up to 16 instead
        /// of 8.
        /// </summary>
        public class DoubleDiceValue : IActionBlock
        {
            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // Check required parameters
                if (parameters.ContainsKey("Attack") && parameters.ContainsKey("Damage"))
                {
                    // Get natural roll
                    string key = "RollResult." + Convert.ToString(parameters["Attack"]) + ".Die01";
                    // The stored attack value is converted to text first because the following
                    // int.Parse needs a string; text that is not a whole number makes int.Parse
                    // throw, which ends the coroutine before the delay and the state reset below.
                    string strNatRoll = Convert.ToString(ActionBlocksProcessor.Storage.Retrieve(key));
                    Debug.Log("Ruleset Builder Plugin: CritData: Nat Roll Was " + strNatRoll);
                    // The crit test below is inclusive: with Range 19, a natural 19 or 20 triggers
                    // the change, while with the default of 20 only a 20 does.
                    int natRoll = int.Parse(strNatRoll);

                    // Determine current crit range
                    int range = parameters.ContainsKey("Range") ? int.Parse(Convert.ToString(parameters["Range"])) : 20;

                    // Check if natRoll is in range
                    if (natRoll >= range)
                    {
                        Debug.Log("Ruleset Builder Plugin: CritData: Doubling Dice Value");
                        // The whole damage roll object is fetched from the branch key rather than
                        // a single die; the cast throws if something other than DiceRollResultData
                        // is stored there.
                        DiceRollResultData damage = (DiceRollResultData)ActionBlocksProcessor.Storage.Retrieve("RollResult." + Convert.ToString(parameters["Damage"]));
                        foreach (DiceGroupResultData group in damage.GroupResults)
                        {
                            foreach (DiceResultData resultData in group.Dice)
                            {
                                // The copy is made into a list so the original values can be
                                // appended after themselves; the loop works one die entry at a
                                // time, so each group keeps its own dice.
                                List<short> results = resultData.Results.ToList();
                                results.AddRange(resultData.Results.ToList());
                                // The Results array is swapped for a new one through reflection
                                // instead of being assigned directly; GetField with no binding
                                // flags finds only a public field of that name.
                                FieldInfo field = typeof(DiceResultData).GetField("Results");
                                field.SetValue(resultData, results.ToArray());
                            }
                        }
                        Debug.Log("Ruleset Builder Plugin: CritData: Removing Previous Roll Result");
                        // The old entries under the damage key are cleared before the modified
                        // roll is handed on, so stored values from the unmodified roll do not sit
                        // beside the new ones.
                        ActionBlocksProcessor.Storage.ClearBranch("RollResult." + Convert.ToString(parameters["Damage"]));
                        Debug.Log("Ruleset Builder Plugin: CritData: Storing Modifier Roll Result");
                        // The modified roll goes back through the same interpreter with the
                        // "RollResult" prefix that all the keys in this file are built from.
                        Roller.PatchRPCDiceResults.DiceResultInterpreter(damage, "RollResult");
                    }
                }
                // Delay comes from the parameters as text and is parsed as a float, so its format
                // follows float.Parse's culture rules; without a Delay entry the pause is 0.1
                // seconds. This wait runs whether or not a crit was found.
                yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f); 
                // The processor is set back to Running only after the pause, so a block that made
                // no change still hands control back.
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Running);
            }
        }

        /// <summary>
        /// Adds one freshly rolled die for each existing result, doubling the dice count; the new
        /// values come from the shared Random, not from the platform's dice.
        /// </summary>
        public class DoubleDice : IActionBlock
        {

            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // Check required parameters
                if (parameters.ContainsKey("Attack") && parameters.ContainsKey("Damage"))
                {
                    // Get natural roll
                    string key = "RollResult." + Convert.ToString(parameters["Attack"]) + ".Die01";
                    string strNatRoll = Convert.ToString(ActionBlocksProcessor.Storage.Retrieve(key));
                    Debug.Log("Ruleset Builder Plugin: CritData: Nat Roll Was "+strNatRoll);
                    int natRoll = int.Parse(strNatRoll);

                    // Determine current crit range
                    int range = parameters.ContainsKey("Range") ? int.Parse(Convert.ToString(parameters["Range"])) : 20;

                    // Check if natRoll is in range
                    if (natRoll >= range)
                    {
                        Debug.Log("Ruleset Builder Plugin: CritData: Doubling Dice Count (Adding Randomly Rolled Dice)");
                        DiceRollResultData damage = (DiceRollResultData)ActionBlocksProcessor.Storage.Retrieve("RollResult." + Convert.ToString(parameters["Damage"]));
                        foreach (DiceGroupResultData group in damage.GroupResults)
                        {
                            foreach (DiceResultData resultData in group.Dice)
                            {
                                // The side count is the text after the first "D" in the resource's
                                // string form; for a resource whose text is "D8" this gives 8. If
                                // no "D" is present, IndexOf returns -1, Substring(0) returns the
                                // whole text, and short.Parse must then succeed on that.
                                short sides = short.Parse(resultData.Resource.ToString().Substring(resultData.Resource.ToString().IndexOf("D")+1));
                                List<short> results = resultData.Results.ToList();
                                // The bound is the original array's length, not the growing list's
                                // count, so exactly as many dice are added as were rolled; two
                                // results give two extra dice.
                                for(int i=0; i<resultData.Results.Length; i++)
                                {
                                    // Random.Next excludes its upper bound, so passing sides + 1
                                    // yields values from 1 to sides inclusive; for a d6 that is 1
                                    // to 6.
                                    results.Add((short)random.Next(1, sides + 1));
                                }
                                FieldInfo field = typeof(DiceResultData).GetField("Results");
                                field.SetValue(resultData, results.ToArray());
                            }
                        }
                        Debug.Log("Ruleset Builder Plugin: CritData: Removing Previous Roll Result");
                        ActionBlocksProcessor.Storage.ClearBranch("RollResult." + Convert.ToString(parameters["Damage"]));
                        Debug.Log("Ruleset Builder Plugin: CritData: Storing Modifier Roll Result");
                        Roller.PatchRPCDiceResults.DiceResultInterpreter(damage, "RollResult");
                    }
                }
                yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f); 
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Running);
            }
        }

        /// <summary>
        /// Appends one maximum face for each existing result; on a d6 with results [2,4], the list
        /// becomes [2,4,6,6], raising the dice total from 6 to 18.
        /// </summary>
        public class AddMaxDice : IActionBlock
        {
            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // Check required parameters
                if (parameters.ContainsKey("Attack") && parameters.ContainsKey("Damage"))
                {
                    // Get natural roll
                    string key = "RollResult." + Convert.ToString(parameters["Attack"]) + ".Die01";
                    string strNatRoll = Convert.ToString(ActionBlocksProcessor.Storage.Retrieve(key));
                    Debug.Log("Ruleset Builder Plugin: CritData: Nat Roll Was " + strNatRoll);
                    int natRoll = int.Parse(strNatRoll);

                    // Determine current crit range
                    int range = parameters.ContainsKey("Range") ? int.Parse(Convert.ToString(parameters["Range"])) : 20;

                    // Check if natRoll is in range
                    if (natRoll >= range)
                    {
                        Debug.Log("Ruleset Builder Plugin: CritData: Adding Max Value Of All Dice To Existing Total");
                        DiceRollResultData damage = (DiceRollResultData)ActionBlocksProcessor.Storage.Retrieve("RollResult." + Convert.ToString(parameters["Damage"]));
                        foreach (DiceGroupResultData group in damage.GroupResults)
                        {
                            foreach (DiceResultData resultData in group.Dice)
                            {
                                // The same side-count parse as in DoubleDice; the parsed value is
                                // used directly as the appended face value.
                                short sides = short.Parse(resultData.Resource.ToString().Substring(resultData.Resource.ToString().IndexOf("D") + 1));
                                List<short> results = resultData.Results.ToList();
                                for (int i = 0; i < resultData.Results.Length; i++)
                                {
                                    // The side count itself is added, once per original result,
                                    // because the loop bound is fixed at the starting length.
                                    results.Add(sides);
                                }
                                FieldInfo field = typeof(DiceResultData).GetField("Results");
                                field.SetValue(resultData, results.ToArray());
                            }
                        }
                        Debug.Log("Ruleset Builder Plugin: CritData: Removing Previous Roll Result");
                        ActionBlocksProcessor.Storage.ClearBranch("RollResult." + Convert.ToString(parameters["Damage"]));
                        Debug.Log("Ruleset Builder Plugin: CritData: Storing Modifier Roll Result");
                        Roller.PatchRPCDiceResults.DiceResultInterpreter(damage, "RollResult");
                    }
                }
                yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f);
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Running);
            }
        }

        /// <summary>
        /// Appends one mid-point value for each existing result, so the added dice have a fixed
        /// value rather than a random one.
        /// </summary>
        public class AddMeanDice : IActionBlock
        {
            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // Check required parameters
                if (parameters.ContainsKey("Attack") && parameters.ContainsKey("Damage"))
                {
                    // Get natural roll
                    string key = "RollResult." + Convert.ToString(parameters["Attack"]) + ".Die01";
                    string strNatRoll = Convert.ToString(ActionBlocksProcessor.Storage.Retrieve(key));
                    Debug.Log("Ruleset Builder Plugin: CritData: Nat Roll Was " + strNatRoll);
                    int natRoll = int.Parse(strNatRoll);

                    // Determine current crit range
                    int range = parameters.ContainsKey("Range") ? int.Parse(Convert.ToString(parameters["Range"])) : 20;

                    // Check if natRoll is in range
                    if (natRoll >= range)
                    {
                        Debug.Log("Ruleset Builder Plugin: CritData: Adding Mean Value Of All Dice To Existing Total");
                        DiceRollResultData damage = (DiceRollResultData)ActionBlocksProcessor.Storage.Retrieve("RollResult." + Convert.ToString(parameters["Damage"]));
                        foreach (DiceGroupResultData group in damage.GroupResults)
                        {
                            foreach (DiceResultData resultData in group.Dice)
                            {
                                short sides = short.Parse(resultData.Resource.ToString().Substring(resultData.Resource.ToString().IndexOf("D") + 1));
                                List<short> results = resultData.Results.ToList();
                                for (int i = 0; i < resultData.Results.Length; i++)
                                {
                                    // Dividing by 2.0 keeps the fraction so Math.Ceiling can round
                                    // it up: a d8 adds 4, a d6 adds 3, and a d5 adds 3, since 2.5
                                    // rounds up to 3.
                                    results.Add((short)Math.Ceiling(sides/2.0));
                                }
                                FieldInfo field = typeof(DiceResultData).GetField("Results");
                                field.SetValue(resultData, results.ToArray());
                            }
                        }
                        Debug.Log("Ruleset Builder Plugin: CritData: Removing Previous Roll Result");
                        ActionBlocksProcessor.Storage.ClearBranch("RollResult." + Convert.ToString(parameters["Damage"]));
                        Debug.Log("Ruleset Builder Plugin: CritData: Storing Modifier Roll Result");
                        Roller.PatchRPCDiceResults.DiceResultInterpreter(damage, "RollResult");
                    }
                }
                yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f); 
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Running);
            }
        }

        /// <summary>
        /// Replaces every result with the die's maximum face instead of appending; the dice count
        /// stays the same, so [2,4] on a d6 becomes [6,6].
        /// </summary>
        public class MakeDiceMax : IActionBlock
        {
            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // Check required parameters
                if (parameters.ContainsKey("Attack") && parameters.ContainsKey("Damage"))
                {
                    // Get natural roll
                    string key = "RollResult." + Convert.ToString(parameters["Attack"]) + ".Die01";
                    string strNatRoll = Convert.ToString(ActionBlocksProcessor.Storage.Retrieve(key));
                    Debug.Log("Ruleset Builder Plugin: CritData: Nat Roll Was " + strNatRoll);
                    int natRoll = int.Parse(strNatRoll);

                    // Determine current crit range
                    int range = parameters.ContainsKey("Range") ? int.Parse(Convert.ToString(parameters["Range"])) : 20;

                    // Check if natRoll is in range
                    if (natRoll >= range)
                    {
                        Debug.Log("Ruleset Builder Plugin: CritData: Making All Dice Max");
                        DiceRollResultData damage = (DiceRollResultData)ActionBlocksProcessor.Storage.Retrieve("RollResult." + Convert.ToString(parameters["Damage"]));
                        foreach (DiceGroupResultData group in damage.GroupResults)
                        {
                            foreach (DiceResultData resultData in group.Dice)
                            {
                                short sides = short.Parse(resultData.Resource.ToString().Substring(resultData.Resource.ToString().IndexOf("D") + 1));
                                // The list starts empty, so the rolled values are discarded and
                                // only the maximum faces remain.
                                List<short> results = new List<short>();
                                // The loop counts the original results so the number of dice is
                                // preserved exactly.
                                for (int i = 0; i < resultData.Results.Length; i++)
                                {
                                    results.Add(sides);
                                }
                                FieldInfo field = typeof(DiceResultData).GetField("Results");
                                field.SetValue(resultData, results.ToArray());
                            }
                        }
                        Debug.Log("Ruleset Builder Plugin: CritData: Removing Previous Roll Result");
                        ActionBlocksProcessor.Storage.ClearBranch("RollResult." + Convert.ToString(parameters["Damage"]));
                        Debug.Log("Ruleset Builder Plugin: CritData: Storing Modifier Roll Result");
                        Roller.PatchRPCDiceResults.DiceResultInterpreter(damage, "RollResult");
                    }
                }
                yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f); 
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Running);
            }
        }

        /// <summary>
        /// Doubles each die entry's Modifier and leaves its Results as they are; only flat bonuses
        /// on the damage roll change.
        /// </summary>
        public class DoubleModifier : IActionBlock
        {

            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // The crit decision is kept in a flag so the modification runs outside the
                // parameter check; the flag is set only inside that check, so the Damage key is
                // read only when Attack and Damage are both present.
                bool crit = false;

                // Check required parameters
                if (parameters.ContainsKey("Attack") && parameters.ContainsKey("Damage"))
                {
                    // Get natural roll
                    string key = "RollResult." + Convert.ToString(parameters["Attack"]) + ".Die01";
                    string strNatRoll = Convert.ToString(ActionBlocksProcessor.Storage.Retrieve(key));
                    // The same inclusive comparison with Range, defaulting to 20, decides the
                    // flag; a non-integer stored value makes int.Parse throw here.
                    int natRoll = int.Parse(strNatRoll);

                    // Determine current crit range
                    int range = parameters.ContainsKey("Range") ? int.Parse(Convert.ToString(parameters["Range"])) : 20;

                    // Check if natRoll is in range
                    if (natRoll >= range)
                    {
                        crit = true;
                    }          
                }

                if (crit)
                {
                    Debug.Log("Ruleset Builder Plugin: CritData: Doubling Modifier");
                    // As in the other blocks, the full roll stored under the damage branch is
                    // fetched and changed in place before being stored again.
                    DiceRollResultData damage = (DiceRollResultData)ActionBlocksProcessor.Storage.Retrieve("RollResult." + Convert.ToString(parameters["Damage"]));
                    foreach (DiceGroupResultData group in damage.GroupResults)
                    {
                        foreach (DiceResultData resultData in group.Dice)
                        {
                            // Modifier is reached through reflection, like Results in the other
                            // blocks; GetField without binding flags finds only a public field.
                            FieldInfo field = typeof(DiceResultData).GetField("Modifier");
                            // Each die entry's own modifier is doubled separately; for example, an
                            // entry with Modifier 3 is stored back with 6.
                            field.SetValue(resultData, resultData.Modifier*2);
                        }
                    }
                    Debug.Log("Ruleset Builder Plugin: CritData: Removing Previous Roll Result");
                    // The old branch is cleared before the roll is handed on so the stored values
                    // reflect only the doubled modifier.
                    ActionBlocksProcessor.Storage.ClearBranch("RollResult." + Convert.ToString(parameters["Damage"]));
                    Debug.Log("Ruleset Builder Plugin: CritData: Storing Modifier Roll Result");
                    Roller.PatchRPCDiceResults.DiceResultInterpreter(damage, "RollResult");
                }
                // The same Delay handling as in the other blocks: the value is parsed as a float,
                // with 0.1 seconds as the fallback.
                yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f); 
                // Control returns to the processor after the pause, whether or not the modifier
                // changed.
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Running);
            }
        }
    }
}
