/*
 * Four action blocks copy creature stats between the shared processor storage and either the
 * instigator or the victim of an attack. Each Activate is a coroutine that first expands storage
 * references in its "Stat" and "Storage" parameters via
 * ActionBlocksProcessor.ReplaceStorageReferences. It then resolves the stat name to an index: "HP"
 * becomes -1, and any other name becomes its position in CampaignSessionManager.StatNames. It then
 * reads or writes that stat, waits for the "Delay" parameter (default 0.1 seconds), and finally
 * sets the processor state to Completed so the next block can run.
 */
using Bounce.Unmanaged;
using Bounce.TaleSpire.AssetManagement;
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using System.Linq;
using ActionBlocks;

namespace ZenraTec
{
    /// <summary>
    /// The nested classes share no state of their own; data passes between them only through
    /// ActionBlocksProcessor.Storage and the creatures' stats.
    /// </summary>
    public class Storage
    {
        // Gets the current value (and max, if set) of a stat of the instigator of the attack and stores it into storage
        public class GetInstigatorStat : ActionBlocks.IActionBlock
        {
            /// <summary>
            /// The result is two storage entries, the stat value under the key and its max under
            /// the key plus ".Max".
            /// </summary>
            IEnumerator ActionBlocks.IActionBlock.Activate(Dictionary<string, System.Object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // Without a "Stat" parameter nothing is stored and no delay is awaited; the block
                // only reports completion.
                if (parameters.ContainsKey("Stat"))
                {
                    string stat = ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Stat"]), instigator, victim);
                    // The key defaults to "Stat". With Storage "Str", the value goes to "Str" and
                    // the max to "Str.Max".
                    string key = parameters.ContainsKey("Storage") ? ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Storage"]), instigator, victim) : "Stat";
                    string[] stats = CampaignSessionManager.StatNames;
                    // The name is compared case-insensitively through ToUpper, so "hp" and "Hp"
                    // also select index -1.
                    if (stat.ToUpper() == "HP")
                    {
                        UnityEngine.Debug.Log("Ruleset Builder Plugin: Storage: Setting " + stat + "/" + stat + ".Max To " + instigator.GetStatByIndex(-1).Value + "/" + instigator.GetStatByIndex(-1).Max);
                        ActionBlocksProcessor.Storage.Store(key, instigator.GetStatByIndex(-1).Value);
                        ActionBlocksProcessor.Storage.Store(key+".Max", instigator.GetStatByIndex(-1).Max);
                    }
                    else
                    {
                        // Every index whose name matches is stored in turn, so with duplicate
                        // names the last match overwrites the earlier ones. An unknown name stores
                        // nothing and raises no error.
                        for (int i = 0; i < stats.Count(); i++)
                        {
                            if (stats[i].ToUpper() == stat.ToUpper())
                            {
                                UnityEngine.Debug.Log("Ruleset Builder Plugin: Storage: Setting " + stat + "/" + stat + ".Max To " + instigator.GetStatByIndex(i).Value + "/" + instigator.GetStatByIndex(i).Max);
                                ActionBlocksProcessor.Storage.Store(key, instigator.GetStatByIndex(i).Value);
                                ActionBlocksProcessor.Storage.Store(key + ".Max", instigator.GetStatByIndex(i).Max);
                            }
                        }
                    }
                    // The delay is parsed with float.Parse, so non-numeric "Delay" text throws
                    // before completion is signalled.
                    yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f);
                }
                // Completion must be set even on the early path; otherwise the processor would be
                // left waiting on this block.
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Completed);
            }
        }

        // Gets the current value (and max, if set) of a stat of the victim of the attack and stores it into storage
        public class GetVictimStat : ActionBlocks.IActionBlock
        {
            /// <summary>
            /// This mirrors GetInstigatorStat exactly but reads from the victim, using the same key
            /// default "Stat" and the same ".Max" suffix.
            /// </summary>
            IEnumerator ActionBlocks.IActionBlock.Activate(Dictionary<string, System.Object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // Here too a missing "Stat" skips both the storage writes and the delay.
                if (parameters.ContainsKey("Stat"))
                {
                    string stat = ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Stat"]), instigator, victim);
                    string key = parameters.ContainsKey("Storage") ? ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Storage"]), instigator, victim) : "Stat";
                    string[] stats = CampaignSessionManager.StatNames;
                    if (stat.ToUpper() == "HP")
                    {
                        UnityEngine.Debug.Log("Ruleset Builder Plugin: Storage: Setting " + stat + "/" + stat + ".Max To " + victim.GetStatByIndex(-1).Value + "/" + victim.GetStatByIndex(-1).Max);
                        ActionBlocksProcessor.Storage.Store(key, victim.GetStatByIndex(-1).Value);
                        ActionBlocksProcessor.Storage.Store(key + ".Max", victim.GetStatByIndex(-1).Max);
                    }
                    else
                    {
                        // A case-insensitive scan over all stat names stores every match, so the
                        // last duplicate wins and an unknown name leaves storage untouched.
                        for (int i = 0; i < stats.Count(); i++)
                        {
                            if (stats[i].ToUpper() == stat.ToUpper())
                            {
                                UnityEngine.Debug.Log("Ruleset Builder Plugin: Storage: Setting " + stat + "/" + stat + ".Max To " + victim.GetStatByIndex(i).Value + "/" + victim.GetStatByIndex(i).Max);
                                ActionBlocksProcessor.Storage.Store(key, victim.GetStatByIndex(i).Value);
                                ActionBlocksProcessor.Storage.Store(key + ".Max", victim.GetStatByIndex(i).Max);
                            }
                        }
                    }
                    yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f);
                }
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Completed);
            }
        }

        // Sets the instigator stat to the stored value (and max, if desired)
        public class SetInstigatorStat : ActionBlocks.IActionBlock
        {
            /// <summary>
            /// The "Storage" parameter holds the value text itself once references are expanded,
            /// not a key to look up.
            /// </summary>
            IEnumerator ActionBlocks.IActionBlock.Activate(Dictionary<string, System.Object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // Both "Stat" and "Storage" are required; if either is missing, the stat is left
                // unchanged, but the delay and completion still happen.
                if (parameters.ContainsKey("Stat") && parameters.ContainsKey("Storage"))
                {
                    string stat = ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Stat"]), instigator, victim);
                    string value = ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Storage"]), instigator, victim);
                    CreatureStat statValue;
                    // A slash separates value from max. Text with no slash sets both from one
                    // number.
                    if (value.Contains("/"))
                    {
                        // For "10/20" this gives Value 10 and Max 20. With "1/2/3", only the first
                        // two parts are used. Non-numeric parts make float.Parse throw.
                        statValue = new CreatureStat(float.Parse(value.Split('/')[0]), float.Parse(value.Split('/')[1]));
                    }
                    else
                    {
                        // For "7" this gives Value 7 and Max 7, so the max is overwritten as well.
                        statValue = new CreatureStat(float.Parse(value), float.Parse(value));
                    }
                    string[] stats = CampaignSessionManager.StatNames;
                    // HP is written through index -1 rather than through an entry in StatNames.
                    if (stat.ToUpper() == "HP")
                    {
                        UnityEngine.Debug.Log("Ruleset Builder Plugin: Storage: Setting HP (Stat Index -1) To " + statValue.Value + "/" + statValue.Max);
                        CreatureManager.SetCreatureStatByIndex(instigator.CreatureId, statValue, -1);
                    }
                    else
                    {
                        // Each stat whose name matches is set to the same value. If no name
                        // matches, nothing is written and nothing is logged.
                        for (int i = 0; i < stats.Count(); i++)
                        {
                            if (stats[i].ToUpper() == stat.ToUpper())
                            {
                                UnityEngine.Debug.Log("Ruleset Builder Plugin: Storage: Setting Stat " + stats[i].ToString() + " (Stat Index " + i.ToString() + ") To " + statValue.Value + "/" + statValue.Max);
                                CreatureManager.SetCreatureStatByIndex(instigator.CreatureId, statValue, i);
                            }
                        }
                    }
                }
                // Unlike the Get blocks, the Set blocks always wait, even when the parameters were
                // missing.
                yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f);
                // Completion is signalled only after the delay has elapsed.
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Completed);
            }
        }

        // Sets the victim stat to the stored value (and max, if desired)
        public class SetVictimStat : ActionBlocks.IActionBlock
        {
            /// <summary>
            /// This behaves identically to SetInstigatorStat but writes to the victim's creature
            /// id.
            /// </summary>
            IEnumerator ActionBlocks.IActionBlock.Activate(Dictionary<string, System.Object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                if (parameters.ContainsKey("Stat") && parameters.ContainsKey("Storage"))
                {
                    string stat = ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Stat"]), instigator, victim);
                    string value = ActionBlocksProcessor.ReplaceStorageReferences(Convert.ToString(parameters["Storage"]), instigator, victim);
                    CreatureStat statValue;
                    // Slash-separated text such as "10/20" sets Value 10 and Max 20, while a
                    // single number such as "7" sets both to 7.
                    if (value.Contains("/"))
                    {
                        statValue = new CreatureStat(float.Parse(value.Split('/')[0]), float.Parse(value.Split('/')[1]));
                    }
                    else
                    {
                        statValue = new CreatureStat(float.Parse(value), float.Parse(value));
                    }
                    string[] stats = CampaignSessionManager.StatNames;
                    // A case-insensitive "HP" maps to index -1. Any other name is searched for in
                    // StatNames.
                    if (stat.ToUpper() == "HP")
                    {
                        UnityEngine.Debug.Log("Ruleset Builder Plugin: Storage: Setting HP (Stat Index -1) To " + statValue.Value + "/" + statValue.Max);
                        CreatureManager.SetCreatureStatByIndex(victim.CreatureId, statValue, -1);
                    }
                    else
                    {
                        for (int i = 0; i < stats.Count(); i++)
                        {
                            if (stats[i].ToUpper() == stat.ToUpper())
                            {
                                UnityEngine.Debug.Log("Ruleset Builder Plugin: Storage: Setting Stat " + stats[i].ToString() + " (Stat Index " + i.ToString() + ") To " + statValue.Value + "/" + statValue.Max);
                                // Every matching index receives the value; an unknown name changes
                                // nothing.
                                CreatureManager.SetCreatureStatByIndex(victim.CreatureId, statValue, i);
                            }
                        }
                    }
                }
                // Here the delay applies whether or not the required parameters were present, and
                // bad "Delay" text throws before completion.
                yield return new WaitForSeconds(parameters.ContainsKey("Delay") ? float.Parse(parameters["Delay"].ToString()) : 0.1f);
                // This signals the processor that the block has finished, after which it can
                // continue with the next action block.
                ActionBlocksProcessor.SetProcessorState(ProcessorState.Completed);
            }
        }
    }
}
