/*
 * Builds a dictionary holding one GUI block, keyed by its id, whose Draw call shows the current
 * processor state of ActionBlocksProcessor as a one-line label.
 */
using System.Collections.Generic;
using ActionBlocks;

namespace ZenraTec
{
    public class ReactionMenu : IGUIBlocks
    {
        public Dictionary<string, IGUIBlock> LoadGUIBlocks()
        {
            Dictionary<string, IGUIBlock> toolbar = new Dictionary<string, IGUIBlock>();

            Toolbar block = new Toolbar();
            // Dictionary.Add throws ArgumentException on a repeated key, so any further block
            // needs a distinct id.
            toolbar.Add(block.id, block);

            return toolbar;
        }

        private class Toolbar : IGUIBlock
        {
            public string id { get { return "Reaction Toolbar"; } }
            public void Draw(int toolbarHorizontalPosition, int toolbarVertialPosition)
            {
                // Both position arguments are ignored; the label always sits at x 30, y 30, 1030
                // wide and 20 tall.
                UnityEngine.GUI.Label(new UnityEngine.Rect(30, 30, 1030, 20), "State: " + ActionBlocksProcessor.GetProcessorState().ToString());
            }
            public int Initialize() { return 0; }
        }
    }
}
