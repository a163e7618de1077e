/*
 * Supplies a single GUI block, keyed "Ruleset Builder Status", whose label shows the
 * ActionBlocksProcessor's current state, sequence name and step info.
 */
using System.Collections.Generic;
using UnityEngine;
using ActionBlocks;

namespace ZenraTec
{
    public class RulesetBuilderStatus : IGUIBlocks
    {
        public RulesetBuilderStatus()
        {
        }

        public Dictionary<string, IGUIBlock> LoadGUIBlocks()
        {
            // Each call builds a new dictionary and a new GUI instance.
            return new Dictionary<string, IGUIBlock>() { { "Ruleset Builder Status", new RulesetBuilderStatusGUI() } };
        }

        private class RulesetBuilderStatusGUI : IGUIBlock
        {
            public int Initialize()
            {
                return 0;
            }

            public void Draw(int toolbarHorizontalPosition, int toolbarVertialPosition)
            {
                // The rectangle is fixed, so both toolbar position arguments are ignored, and the
                // text is rebuilt from the processor on every Draw call.
                GUI.Label(new Rect(30, 1040, 1860, 30), "State: " + ActionBlocksProcessor.GetProcessorState().ToString() + ", Sequence: " + ActionBlocksProcessor.GetSequenceName()+", Step: "+ActionBlocksProcessor.GetStepInfo());
            }
        }
    }
}
