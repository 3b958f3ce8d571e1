/*
 * Describes one user command: its name, shortcut, display text, the EventHandler to run, an
 * EventNotification for requests, and the item types it applies to.
 */
using System;

namespace GenericUtilities
{
    public class CustomCommand
    {
        string _commandName;
        string _commandText;
        string _commandShortCut;
        EventHandler _commandEvent;
        GenericItem.ItemTypes[] _requestedTypes;
        EventNotification _requestEvent;

        /// <summary>
        /// types is a params array, so a call with no trailing types gives an empty array, not
        /// null.
        /// </summary>
        public CustomCommand(string name, string shortCut, string text, EventHandler hdl, EventNotification reqHdl, params GenericItem.ItemTypes[] types)
        {
            _commandName = name;
            _commandShortCut = shortCut;
            _commandText = text;
            _requestedTypes = types;
            _commandEvent = hdl;
            _requestEvent = reqHdl;
        }

        /// <summary>
        /// This form leaves every field null, for callers that fill in the properties afterwards.
        /// </summary>
        public CustomCommand(){}

        public string CommandName
        {
            get { return _commandName; }
            set { _commandName = value; }
        }

        public string CommandShortCut
        {
            get { return _commandShortCut; }
            set { _commandShortCut = value; }
        }

        public string CommandText
        {
            get { return _commandText; }
            set { _commandText = value; }
        }

        public EventHandler CommandEvent
        {
            get { return _commandEvent; }
            set { _commandEvent = value; }
        }

        /// <summary>
        /// The same array instance is returned and stored, so changes to its elements are seen by
        /// the command.
        /// </summary>
        public GenericItem.ItemTypes[] RequestedTypes
        {
            get { return _requestedTypes; }
            set { _requestedTypes = value; }
        }

        public EventNotification RequestEvent
        {
            get { return _requestEvent; }
            set { _requestEvent = value; }
        }
    }
}
