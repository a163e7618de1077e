using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ActionBlocks;
using BepInEx;
using UnityEngine;

namespace ZenraTec
{
    /// <summary>
    /// Runs sequences of action blocks, one step after another, and draws the processor's dialog.
    /// Blocks reach the shared storage, the sequence's creatures and the state through its static members.
    /// </summary>
    [BepInPlugin("org.zenratec.plugins.rulesetbuilder", "Ruleset Builder Plugin", "1.0.0.0")]
    public class ActionBlocksProcessor : BaseUnityPlugin
    {
        // The dialog's toolbar row, clear of the labels drawn at y 30 and y 1040
        private const int toolbarHorizontalPosition = 30;
        private const int toolbarVertialPosition = 60;

        private static ActionBlocksProcessor instance;
        private static ProcessorState state = ProcessorState.Completed;
        private static string sequenceName = "";
        private static string stepInfo = "";
        private List<(IGUIBlock block, int width)> toolbar;

        public static class Storage
        {
            private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public static void Store(string key, object value)
            {
                values[key] = value;
            }

            /// <summary>
            /// The object stored under the key, or null for a key never stored.
            /// </summary>
            public static object Retrieve(string key)
            {
                return values.TryGetValue(key, out object value) ? value : null;
            }

            /// <summary>
            /// Removes the key and every key below it, e.g. "RollResult.Damage" and "RollResult.Damage.Total".
            /// </summary>
            public static void ClearBranch(string key)
            {
                foreach (string stored in values.Keys.Where(stored => stored == key || stored.StartsWith(key + ".")).ToList())
                {
                    values.Remove(stored);
                }
            }

            public static void Setting(string key, object value)
            {
                Store(key, value);
            }
        }

        public static class References
        {
            internal static CreatureBoardAsset instigator;
            internal static CreatureBoardAsset victim;

            public static CreatureBoardAsset GetInstigator()
            {
                return instigator;
            }

            public static CreatureBoardAsset GetVictim()
            {
                return victim;
            }
        }

        /// <summary>
        /// Each {Key} whose key is stored becomes the stored value; any other text stays as written.
        /// </summary>
        public static string ReplaceStorageReferences(string text, CreatureBoardAsset instigator, CreatureBoardAsset victim)
        {
            return Regex.Replace(text, @"\{([^{}]+)\}", reference =>
            {
                object value = Storage.Retrieve(reference.Groups[1].Value);
                return value == null ? reference.Value : Convert.ToString(value);
            });
        }

        public static void SetProcessorState(ProcessorState newState)
        {
            state = newState;
        }

        public static ProcessorState GetProcessorState()
        {
            return state;
        }

        public static string GetSequenceName()
        {
            return sequenceName;
        }

        public static string GetStepInfo()
        {
            return stepInfo;
        }

        /// <summary>
        /// Runs the steps in order. Each step names its block under "Block", as "Outer.Block" (e.g.
        /// "Roller.RollDice"), and is itself the block's parameters.
        /// </summary>
        public static void Execute(string sequenceName, List<Dictionary<string, object>> steps, CreatureBoardAsset instigator, CreatureBoardAsset victim)
        {
            instance.StartCoroutine(Run(sequenceName, steps, instigator, victim));
        }

        private static IEnumerator Run(string name, List<Dictionary<string, object>> steps, CreatureBoardAsset instigator, CreatureBoardAsset victim)
        {
            sequenceName = name;
            References.instigator = instigator;
            References.victim = victim;
            for (int step = 0; step < steps.Count; step++)
            {
                string blockName = Convert.ToString(steps[step]["Block"]);
                stepInfo = (step + 1) + "/" + steps.Count + " " + blockName;
                SetProcessorState(ProcessorState.Running);
                Type blockType = Types().FirstOrDefault(type => typeof(IActionBlock).IsAssignableFrom(type) && type.DeclaringType != null && type.DeclaringType.Name + "." + type.Name == blockName);
                if (blockType == null)
                {
                    Debug.Log("Ruleset Builder Plugin: Processor: No Action Block Named '" + blockName + "', Ending Sequence " + name);
                    break;
                }
                Debug.Log("Ruleset Builder Plugin: Processor: Step " + stepInfo);
                IEnumerator activation = ((IActionBlock)Activator.CreateInstance(blockType)).Activate(steps[step], instigator, victim);
                while (activation.MoveNext())
                {
                    yield return activation.Current;
                }
                // A requested roll goes on once the dice result patch sets RollComplete
                while (GetProcessorState() == ProcessorState.RollRequested)
                {
                    yield return null;
                }
            }
            SetProcessorState(ProcessorState.Completed);
        }

        private static IEnumerable<Type> Types()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes()).Where(type => type.IsClass && !type.IsAbstract);
        }

        private void Awake()
        {
            instance = this;
            Dictionary<string, IGUIBlock> blocks = new Dictionary<string, IGUIBlock>();
            foreach (Type type in Types().Where(type => typeof(IGUIBlocks).IsAssignableFrom(type)))
            {
                foreach (KeyValuePair<string, IGUIBlock> block in ((IGUIBlocks)Activator.CreateInstance(type)).LoadGUIBlocks())
                {
                    blocks.Add(block.Key, block.Value);
                }
            }
            toolbar = blocks.Values.Select(block => (block, block.Initialize())).ToList();
        }

        private void OnGUI()
        {
            int x = toolbarHorizontalPosition;
            foreach ((IGUIBlock block, int width) in toolbar)
            {
                block.Draw(x, toolbarVertialPosition);
                x += width;
            }
        }
    }
}
