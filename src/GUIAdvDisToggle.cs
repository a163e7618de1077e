/*
 * Adds a three-button roll mode selector to the ActionBlocks processor dialog and keeps the
 * "RollMode" setting in step with it. LoadGUIBlocks gives the host one named content block. Its
 * Initialize loads six on/off icons, styles the label and writes the normal mode to the setting.
 * Draw then renders a label and three icon buttons, and a click changes the shared static state
 * and rewrites the setting. Icons, style and state are static, so every content instance shares
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FileAccessPlugin;
using ActionBlocks;

namespace ZenraTec
{
    /// <summary>
    /// Adds a roll mode toggle (advantage, normal, disadvantage) to the ActionBlock Processor Dialog
    /// </summary>
    public class GUIAdvDisToggle : IGUIBlocks
    {
        /// <summary>
        /// Starts as normal because normal is the enum's first member, with value 0. This matches
        /// the value Initialize writes.
        /// </summary>
        private static RollMethod state;

        public Dictionary<string, IGUIBlock> LoadGUIBlocks()
        {
            // The dictionary key is the name under which the host registers this block.
            return new Dictionary<string, IGUIBlock>() { { "Roll Mode Toggle", new GUIAdvDisToggleContent() } };
        }

        /// <summary>
        /// Nested class that implements the IGUIBlock interface
        /// </summary>
        private class GUIAdvDisToggleContent : IGUIBlock
        {
            public int Initialize()
            {
                iconAdvShow = FileAccessPlugin.Image.LoadTexture("GUIAdvDisToggleContent.Adv.On.png");
                iconAdvHide = FileAccessPlugin.Image.LoadTexture("GUIAdvDisToggleContent.Adv.Off.png");
                iconNorShow = FileAccessPlugin.Image.LoadTexture("GUIAdvDisToggleContent.Nor.On.png");
                iconNorHide = FileAccessPlugin.Image.LoadTexture("GUIAdvDisToggleContent.Nor.Off.png");
                iconDisShow = FileAccessPlugin.Image.LoadTexture("GUIAdvDisToggleContent.Dis.On.png");
                iconDisHide = FileAccessPlugin.Image.LoadTexture("GUIAdvDisToggleContent.Dis.Off.png");
                // The label is grey (about 97 of 255 per channel) when normal or active and a
                // lighter grey (128 of 255) on hover.
                labelStyle.normal.textColor = new Color(0.38039216f, 0.38039216f, 0.38039216f);
                labelStyle.active.textColor = new Color(0.38039216f, 0.38039216f, 0.38039216f);
                labelStyle.hover.textColor = new Color(0.50196078f, 0.50196078f, 0.50196078f);
                labelStyle.fontSize = 18;
                labelStyle.fontStyle = FontStyle.Normal;
                // Uppercasing "normal" gives "NORMAL", and taking three letters gives "NOR". The
                // other modes store "ADV" and "DIS".
                ActionBlocksProcessor.Storage.Setting("RollMode", RollMethod.normal.ToString().ToUpper().Substring(0,3));
                // The last button starts at offset 150 and is 22 wide, so it ends at 172, inside
                // the 175 returned.
                return 175;
            }

            /// <summary>
            /// Draws the GUI at the requested location.
            /// </summary>
            /// <param name="toolbarHorizontalPosition"></param>
            /// <param name="toolbarVertialPosition"></param>
            public void Draw(int toolbarHorizontalPosition, int toolbarVertialPosition)
            {
                GUI.Label( new Rect( toolbarHorizontalPosition, toolbarVertialPosition, 22, 22), "Roll Mode:", labelStyle);
                // Buttons sit 25 px apart from offset 100. The "On" icon marks the current state.
                // GUI.Button returns true only on the call that registers a click, so state and
                // setting change only then.
                if (GUI.Button(new Rect(toolbarHorizontalPosition+100, toolbarVertialPosition, 22, 22), (state==GUIAdvDisToggle.RollMethod.advantage?iconAdvShow:iconAdvHide))) { state = GUIAdvDisToggle.RollMethod.advantage; ActionBlocksProcessor.Storage.Setting("RollMode", state.ToString().ToUpper().Substring(0, 3)); }
                if (GUI.Button(new Rect(toolbarHorizontalPosition+125, toolbarVertialPosition, 22, 22), (state==GUIAdvDisToggle.RollMethod.normal?iconNorShow:iconNorHide))) { state = GUIAdvDisToggle.RollMethod.normal; ActionBlocksProcessor.Storage.Setting("RollMode", state.ToString().ToUpper().Substring(0, 3)); }
                if (GUI.Button(new Rect(toolbarHorizontalPosition+150, toolbarVertialPosition, 22, 22), (state==GUIAdvDisToggle.RollMethod.disadvantage?iconDisShow:iconDisHide))) { state = GUIAdvDisToggle.RollMethod.disadvantage; ActionBlocksProcessor.Storage.Setting("RollMode", state.ToString().ToUpper().Substring(0, 3)); }
            }
        }

        static Texture2D iconAdvShow = null;
        static Texture2D iconAdvHide = null;
        static Texture2D iconNorShow = null;
        static Texture2D iconNorHide = null;
        static Texture2D iconDisShow = null;
        static Texture2D iconDisHide = null;
        static GUIStyle labelStyle = new GUIStyle();

        /// <summary>
        /// Member order matters, because it makes normal the default value of state.
        /// </summary>
        enum RollMethod
        {
            normal,
            advantage,
            disadvantage
        }
    }
}
