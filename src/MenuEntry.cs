#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Nuclex.Input;
#endregion

namespace Afterdeath
{
    /// <summary>
    /// One line of a MenuScreen. A plain entry raises Selected when chosen; an on/off entry,
    /// made with a bool, flips EntryBool instead.
    /// </summary>
    class MenuEntry
    {
        #region Fields

        string text;
        bool entryBool;
        bool hasEntryBool;
        Vector2 position;

        #endregion

        #region Properties

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// The value of an on/off entry.
        /// </summary>
        public bool EntryBool
        {
            get { return entryBool; }
            set { entryBool = value; }
        }

        /// <summary>
        /// True for an on/off entry.
        /// </summary>
        public bool HasEntryBool
        {
            get { return hasEntryBool; }
        }

        /// <summary>
        /// Where the entry is drawn; set by the menu's UpdateMenuEntryLocations.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        #endregion

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Selected;

        internal void OnSelectEntry(ExtendedPlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        #endregion

        #region Initialization

        public MenuEntry(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// An on/off entry starting at entryBool.
        /// </summary>
        public MenuEntry(string text, bool entryBool)
        {
            this.text = text;
            this.entryBool = entryBool;
            hasEntryBool = true;
        }

        #endregion
    }
}
