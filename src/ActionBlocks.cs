using System.Collections;
using System.Collections.Generic;

namespace ActionBlocks
{
    /// <summary>
    /// A step of a sequence: Activate reads its parameters, works on the instigator, the victim and
    /// the processor's storage, and sets the processor's state when it ends.
    /// </summary>
    public interface IActionBlock
    {
        IEnumerator Activate(Dictionary<string, object> parameters, CreatureBoardAsset instigator, CreatureBoardAsset victim);
    }

    /// <summary>
    /// A part of the processor's dialog. Initialize returns the width the block takes in the toolbar.
    /// </summary>
    public interface IGUIBlock
    {
        int Initialize();
        void Draw(int toolbarHorizontalPosition, int toolbarVertialPosition);
    }

    /// <summary>
    /// Hands the processor's dialog its GUI blocks, each under an id of its own.
    /// </summary>
    public interface IGUIBlocks
    {
        Dictionary<string, IGUIBlock> LoadGUIBlocks();
    }

    public enum ProcessorState
    {
        Completed,
        Running,
        SUCCESS,
        RollRequested,
        RollComplete
    }
}
