/*
 * Measures the straight-line distance between the referenced instigator and victim, stores it
 * under the name given by the "Storage" parameter, then waits and reports success to the
 * processor.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace ZenraTec
{
    public class Range
    {
        public class GetRange : ActionBlocks.IActionBlock
        {
            public IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim)
            {
                // If either creature or the Storage key is missing, nothing is stored, but the
                // block still waits and reports SUCCESS.
                if (ActionBlocksProcessor.References.GetInstigator() != null && ActionBlocksProcessor.References.GetVictim() != null && parameters.ContainsKey("Storage"))
                {
                    Vector3 instigatorPosition = ActionBlocksProcessor.References.GetInstigator().CorrectPos;
                    Vector3 victimPosition = ActionBlocksProcessor.References.GetVictim().CorrectPos;
                    // The stored range is the Euclidean length, so positions (3,4,0) and (0,0,0)
                    // give 5.
                    Vector3 difference = instigatorPosition - victimPosition;
                    Debug.Log("Ruleset Builder Plugin: Range: Range Is " + difference.magnitude);
                    ActionBlocksProcessor.Storage.Store(Convert.ToString(parameters["Storage"]), difference.magnitude);
                }
                // Delay is parsed as a float from its string form; without it the wait is 0.1
                // seconds.
                yield return new WaitForSeconds((parameters.ContainsKey("Delay")) ? float.Parse(parameters["Delay"].ToString()) : 0.1f);
                ActionBlocksProcessor.SetProcessorState(ActionBlocks.ProcessorState.SUCCESS);
                yield break;
            }
        }
    }
}
