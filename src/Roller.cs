/*
 * Requests dice rolls through TaleSpire dice URLs whose roll name is tagged "ActionBlock.Roller."
 * plus a three-letter mode ("Adv", "Dis" or "Nor") and '=', then catches the results with a
 * Harmony prefix on DiceManager.RPC_DiceResult. For a tagged result the patch strips the tag, and
 * for Adv/Dis (which were rolled with the dice count doubled) it keeps the better or worse half of
 * the first die's results. It then writes the values into ActionBlocksProcessor.Storage, sets the
 * processor state to RollComplete and suppresses TaleSpire's own result handling. The roll blocks
 * set RollRequested before waiting. Initialize must run before any roll, because the patch is only
 * active once it has applied it.
 */
using ActionBlocks;
using HarmonyLib;
using Bounce.TaleSpire.AssetManagement;
using System.IO;
using System.Linq;
using System.Reflection;
using Bounce.Unmanaged;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace ZenraTec
{
    /// <summary>
    /// Container for the Harmony patch and the three action blocks; it holds no state of its own.
    /// </summary>
    public class Roller
    {
        // Harmony patch to intercept the roll results
        [HarmonyPatch(typeof(DiceManager), "RPC_DiceResult")]
        public static class PatchRPCDiceResults
        {
            /// <summary>
            /// Harmony prefix: returning false skips the original RPC_DiceResult, so tagged rolls
            /// never reach TaleSpire's normal result display, while untagged rolls pass through
            /// unchanged.
            /// </summary>
            public static bool Prefix(bool isGmOnly, byte[] diceListData, PhotonMessageInfo msgInfo)
            {
                Debug.Log("Ruleset Builder Plugin: Roller: Roll Result Detected");
                // Results that arrive while no board is loaded are left to the original method.
                if (BoardSessionManager.InBoard)
                {
                    // Ensure there is something to preess
                    if (diceListData != null)
                    {
                        // Read the roll data (Report doesn't seem to work all times because it uses Field Reflection to access a member of a protected internal class)
                        DiceManager.DiceRollResultData diceResult = BinaryIO.FromByteArray<DiceManager.DiceRollResultData>(diceListData, (BinaryReader br) => br.ReadDiceRollResultData());
                        // The bytes are decoded a second time so that one copy keeps every rolled
                        // die while the other is trimmed for Adv/Dis.
                        DiceManager.DiceRollResultData diceResultSave = BinaryIO.FromByteArray<DiceManager.DiceRollResultData>(diceListData, (BinaryReader br) => br.ReadDiceRollResultData());
                        // Only the first group's name is checked for the tag; only that group's
                        // first die is ever trimmed.
                        if (diceResult.GroupResults[0].Name.StartsWith("ActionBlock.Roller."))
                        {
                            // Reads the three characters after the 19-character tag, e.g. "Adv"
                            // from a name starting "ActionBlock.Roller.Adv=".
                            String prefix = diceResult.GroupResults[0].Name.Substring("ActionBlock.Roller.".Length, 3);
                            Debug.Log("Ruleset Builder Plugin: Roller: Correcting Roll Name (Removing Ruleset Builder Prefix)");
                            // The name is written through reflection on the field; both decoded
                            // copies get the same shortened name.
                            FieldInfo fi = typeof(DiceManager.DiceGroupResultData).GetRuntimeField("Name");
                            // fix original group name
                            fi.SetValue(diceResult.GroupResults[0], diceResult.GroupResults[0].Name.Substring("ActionBlock.Roller.???=".Length));
                            // fix saved group name
                            fi.SetValue(diceResultSave.GroupResults[0], diceResultSave.GroupResults[0].Name.Substring("ActionBlock.Roller.???=".Length));

                            // The "???=" in the length literal only stands for the three mode
                            // letters plus '=', so 23 characters are removed from the name.
                            Debug.Log("Ruleset Builder Plugin: Roller: Ruleset Builder Roll Result Detected");
                            // Reference to the first die's results; the Adv/Dis branch replaces it
                            // with a new array rather than editing it in place.
                            short[] dieResults = diceResult.GroupResults[0].Dice[0].Results;
                            if (prefix.ToUpper() == "ADV" || prefix.ToUpper() == "DIS")
                            {
                                // The untrimmed copy is stored under "RollComplete" before
                                // trimming, so every doubled die stays readable there.
                                DiceResultInterpreter(diceResultSave, "RollComplete");
                                Debug.Log("Ruleset Builder Plugin: Roller: Applying " + prefix);
                                // values[0] sums the first half and values[1] the second half; the
                                // halves come from integer division of the result count.
                                int[] values = new int[2];
                                // calculate sum of first half nd second half of die rolls
                                for (int i = 0; i < diceResult.GroupResults[0].Dice[0].Results.Length / 2; i++)
                                {
                                    values[0] = values[0] + diceResult.GroupResults[0].Dice[0].Results[i];
                                }
                                for (int i = diceResult.GroupResults[0].Dice[0].Results.Length / 2; i < diceResult.GroupResults[0].Dice[0].Results.Length; i++)
                                {
                                    values[1] = values[1] + diceResult.GroupResults[0].Dice[0].Results[i];
                                }
                                // first half is used if ADV and first half is greater than second half OR DIS and first half is less than second half
                                if ((prefix.ToUpper() == "ADV" && values[0] >= values[1]) || (prefix.ToUpper() == "DIS" && values[0] < values[1]))
                                {
                                    // Example: results [3,5,2,6] give sums 8 and 8; ADV wins ties
                                    // (8 >= 8) and keeps [3,5], while DIS needs a strictly smaller
                                    // first half, so it keeps [2,6].
                                    Array.Resize(ref dieResults, diceResult.GroupResults[0].Dice[0].Results.Length / 2);
                                }
                                else
                                {
                                    // Keeps the second half by skipping the first Length/2
                                    // entries.
                                    dieResults = dieResults.Skip(diceResult.GroupResults[0].Dice[0].Results.Length / 2).ToArray<short>();
                                }
                                Debug.Log("Ruleset Builder Plugin: Roller: Correcting Roll Results (Adv/Dis Only)");
                                // fix status of the dieresults - results
                                fi = typeof(DiceManager.DiceResultData).GetRuntimeField("Results");
                                // Only the copy later stored as "RollResult" gets the trimmed
                                // array.
                                fi.SetValue(diceResult.GroupResults[0].Dice[0], dieResults);
                            }
                            // store interpreted roll results in case anyone wants to refer to them in the future
                            DiceResultInterpreter(diceResult, "RollResult");
                            // Generate the ActionBlocksState.RollComplete event
                            ActionBlocksProcessor.SetProcessorState(ProcessorState.RollComplete);
                            // Skip the normal dice result processing
                            return false;
                        }
                    }
                }
                // Allow normal dice results to be processed
                return true;
            }

            // Store storage references for RollResult and indvidual groups/dice as needed
            public static void DiceResultInterpreter(DiceManager.DiceRollResultData diceResult, string prefix = "RollResult")
            {
                // Each group is stored whole under prefix.GroupName, then per-die values under
                // keys built from the same name.
                foreach (DiceManager.DiceGroupResultData group in diceResult.GroupResults)
                {
                    Debug.Log("Ruleset Builder Plugin: Roller: Interpreting Roll Results (Storing As " + prefix + "." + group.Name + ")");
                    ActionBlocksProcessor.Storage.Store(prefix + "." + group.Name, diceResult);
                    foreach (DiceManager.DiceResultData die in group.Dice)
                    {
                        int total = 0;
                        string formula = "";
                        string expanded = "";
                        // Takes the text after the first 'D' of the die resource's string form as
                        // the size part of the formula.
                        string xdy = die.Resource.ToString().Substring(die.Resource.ToString().IndexOf("D") + 1);
                        // The count comes from the result count, so after an Adv/Dis trim the
                        // formula shows the kept dice, e.g. "2D20" rather than "4D20".
                        formula = die.Results.Length.ToString() + "D" + xdy;
                        // Die keys are numbered from 1 with two digits (Die01, Die02, ...) and
                        // restart for each die in the group.
                        int index = 1;
                        // formula: calculate total and append each roll result
                        foreach (int value in die.Results)
                        {
                            total += value;
                            expanded += value.ToString() + ",";
                            // Formula, Expanded, Total and DieNN keys carry the group name but not
                            // a die index, so with several dice in one group the later die's
                            // values overwrite the earlier ones.
                            ActionBlocksProcessor.Storage.Store(prefix + "." + group.Name + ".Die" + index.ToString("00"), value);
                            index++;
                        }
                        // Drops the trailing comma; an empty Results array would leave expanded
                        // empty and make this Substring throw.
                        expanded = expanded.Substring(0, expanded.Length - 1);
                        // Any operator other than Plus is treated as a subtraction.
                        if (die.DiceOperator == DiceManager.DiceOperator.Plus)
                        {
                            formula = formula + "+" + die.Modifier.ToString();
                            expanded = expanded + "+" + die.Modifier.ToString();
                            total = total + die.Modifier;
                        }
                        else
                        {
                            formula = formula + "-" + die.Modifier.ToString();
                            expanded = expanded + "-" + die.Modifier.ToString();
                            total = total - die.Modifier;
                        }
                        // Example: results 3 and 5 with Plus 2 store Formula "2D20+2", Expanded
                        // "3,5+2" and Total 10.
                        ActionBlocksProcessor.Storage.Store(prefix + "." + group.Name + ".Formula", formula);
                        ActionBlocksProcessor.Storage.Store(prefix + "." + group.Name + ".Expanded", expanded);
                        ActionBlocksProcessor.Storage.Store(prefix + "." + group.Name + ".Total", total);

                    }
                }
            }
        }

        /// <summary>
        /// Applies the patch; no roll is intercepted until this block has run.
        /// </summary>
        public class Initialize : IActionBlock
        {
            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // PatchAll applies every HarmonyPatch-attributed class in the executing assembly,
                // including PatchRPCDiceResults.
                var harmony = new Harmony("org.zenratec.plugins.rulesetbuilder.actionblock.roller");
                harmony.PatchAll();
                // Optional "Delay" parameter in seconds, parsed with float.Parse; it defaults to
                // 0.1.
                yield return new UnityEngine.WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f);
            }
        }

        public class RollDice : IActionBlock
        {
            /// <summary>
            /// The formula is expected as "Name:countDsize..." because the Adv/Dis count is read
            /// after the ':'.
            /// </summary>
            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                if (parameters.ContainsKey("Formula"))
                {
                    string formula = ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Formula"]), instigator, victim);
                    // The method is resolved through storage references and upper-cased; a missing
                    // "Method" parameter means a normal roll.
                    string method = parameters.ContainsKey("Method") ? ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Method"]), instigator, victim).ToUpper() : "NOR";


                    Debug.Log("Ruleset Builder Plugin: Roller: Rolling Mode '"+method+"'");

                    //
                    // Adv/Dis adds 'virtual' die and modifies the prefix so the actual roll result can be interpretted
                    // The Adv/Dis result will be intepretted and decided by the Harmony patch. 
                    //

                    if (method == "ADV")
                    {                        
                        // The count is the text between the first ':' and the next 'D'.
                        string count = formula.Substring(formula.IndexOf(":") + 1);
                        count = count.Substring(0, count.IndexOf("D"));
                        Debug.Log("Ruleset Builder Plugin: Roller: Rolling '" + count + "' Dice");
                        // Example: "Attack:2D20+3" gives count "2" and becomes "Attack:4D20+3", so
                        // the patch can compare two halves of 2 dice.
                        formula = formula.Replace(":" + count + "D", ":" + Convert.ToString(Int32.Parse(count) * 2) + "D");
                        Debug.Log("Ruleset Builder Plugin: Roller: Rolling '" + formula + "'");
                        // The mode letters after the tag are what the patch reads back to decide
                        // between keeping the higher or the lower half.
                        LocalConnectionManager.ProcessTaleSpireUrl("talespire://dice/ActionBlock.Roller.Adv=" + formula);
                    }
                    else if (method == "DIS")
                    {
                        string count = formula.Substring(formula.IndexOf(":") + 1);
                        count = count.Substring(0, count.IndexOf("D"));
                        Debug.Log("Ruleset Builder Plugin: Roller: Rolling '" + count + "' Dice");
                        formula = formula.Replace(":" + count + "D", ":" + Convert.ToString(Int32.Parse(count) * 2) + "D");
                        Debug.Log("Ruleset Builder Plugin: Roller: Rolling '" + formula + "'");
                        LocalConnectionManager.ProcessTaleSpireUrl("talespire://dice/ActionBlock.Roller.Dis=" + formula);
                    }
                    else
                    {
                        Debug.Log("Ruleset Builder Plugin: Roller: Rolling '" + formula + "'");
                        // Normal rolls still carry the tag, so they are intercepted and stored but
                        // not trimmed.
                        LocalConnectionManager.ProcessTaleSpireUrl("talespire://dice/ActionBlock.Roller.Nor=" + formula);
                    }
                }
                // The state is set to RollRequested before the delay, so a result that comes back
                // during the wait keeps the RollComplete that the patch sets.
                ActionBlocksProcessor.SetProcessorState(ProcessorState.RollRequested);
                // Without a "Formula" parameter nothing is rolled, but the state is still set to
                // RollRequested.
                yield return new UnityEngine.WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f);
            }
        }

        // Some WotR tables require a Reaction roll (using another d20) as part of the Reaction action
        public class RollReactionDice : IActionBlock
        {
            /// <summary>
            /// Same flow as RollDice, but the formula has no "Name:" part and the method is not run
            /// through storage references.
            /// </summary>
            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                if (parameters.ContainsKey("Formula"))
                {
                    string formula = ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Formula"]), instigator, victim);
                    Debug.Log("Ruleset Builder Plugin: Roller: Rolling '" + formula + "'");
                    if (parameters.ContainsKey("Method") && Convert.ToString(parameters["Method"]).ToUpper() == "ADV")
                    {
                        // The count is the text before the first 'D', e.g. "1D20" becomes "2D20".
                        formula = (Int32.Parse(formula.Substring(0, formula.IndexOf("D"))) * 2).ToString() + formula.Substring(formula.IndexOf("D"));
                        LocalConnectionManager.ProcessTaleSpireUrl("talespire://dice/ActionBlock.Roller.Adv=" + formula);
                    }
                    else if (parameters.ContainsKey("Method") && Convert.ToString(parameters["Method"]).ToUpper() == "DIS")
                    {
                        formula = (Int32.Parse(formula.Substring(0, formula.IndexOf("D"))) * 2).ToString() + formula.Substring(formula.IndexOf("D"));
                        LocalConnectionManager.ProcessTaleSpireUrl("talespire://dice/ActionBlock.Roller.Dis=" + formula);
                    }
                    else
                    {
                        LocalConnectionManager.ProcessTaleSpireUrl("talespire://dice/ActionBlock.Roller.Nor=" + formula);
                    }
                }
                // The state is set after the URL is sent, so the patch's RollComplete can only
                // stay set if the result arrives after this line.
                ActionBlocksProcessor.SetProcessorState(ProcessorState.RollRequested);
                // Same optional "Delay" handling as the other blocks, defaulting to 0.1 seconds.
                yield return new UnityEngine.WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f);
            }
        }        
    }
}
