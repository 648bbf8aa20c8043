/*
 * Extends a string-command session of CommunicationData items with three views built from its
 * entries: command declarations, their ASCII command strings and protocols. Each view is built
 * from the current items on demand unless a setter has stored an explicit value, which then takes
 * precedence. Built results are not cached, so each read without a stored value allocates a new
 * array or list.
 */
using System.Collections.Generic;
using Raylib.Multidrop.model;
using Raylib.Multidrop.components.protocol;

namespace Raylib.Multidrop.model
{
    public class DataSession<T> : StringCommandDataSession<T> where T : CommunicationData
    {
        private CommandDeclaration[] _commands;

        public CommandDeclaration[] CommandDeclarations
        {
            get
            {
                // While nothing is stored, the array is rebuilt from the items on every read, so
                // it follows items that are added or removed later.
                if (_commands == null)
                {
                    CommandDeclaration[] commands = new CommandDeclaration[this.Count];
                    for (int i = 0; i < Count; i++)
                    {
                        commands[i] = this[i].CommandDeclaration;
                    }
                    return commands;
                }
                else
                {
                    return _commands;
                }
            }
            set
            {
                // A stored array is returned as is, even if it no longer matches the items;
                // storing null returns to building from the items.
                _commands = value;
            }
        }

        /// <summary>
        /// Maps each declaration to its ascii_cmd value in the same order; an empty input gives an
        /// empty array.
        /// </summary>
        public static string[] commandListToArray(CommandDeclaration[] cmdDec)
        {
            string[] cmdArray = new string[cmdDec.Length];

            for (int i = 0; i < cmdDec.Length; i++)
            {
                cmdArray[i] = cmdDec[i].ascii_cmd.Value;
            }

            return cmdArray;
        }

        private List<AsciiProtocol> _protocols;
        public List<AsciiProtocol> Protocols
        {
            get
            {
                // As with CommandDeclarations, each read rebuilds the list in item order until a
                // list is stored.
                if (_protocols == null)
                {
                    List<AsciiProtocol> protocols = new List<AsciiProtocol>();
                    for (int i = 0; i < this.Count; i++)
                    {
                        protocols.Add(this[i].Protocol);
                    }
                    return protocols;
                }
                else
                {
                    return _protocols;
                }
            }
            set
            {
                _protocols = value;
            }
		}

        /// <summary>
        /// Lets a session be used directly as a condition: it converts to true whenever it compares
        /// unequal to null.
        /// </summary>
        public static implicit operator bool(DataSession<T> d)
        {
            return !(d == null);
        }
    }
}
