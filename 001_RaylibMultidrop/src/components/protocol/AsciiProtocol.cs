/*
 * Builds the ASCII command strings sent to a device and classifies the replies it sends back.
 * Outgoing strings are made from an optional three-digit multidrop address, a prefix or suffix
 * character, an optional head number and the command text. The address and head come from the
 * instance's two fields, which are set by the constructor, Setup, the properties or DisableHeadID.
 * Replies are first tested for a leading error or notification character, skipping the address
 * digits when a multidrop address is set, and then searched for range and fault markers to pick a
 * ResponseErrorType. ExtractResult cuts the value out from after the command name, and a single
 * StringBuilder is reused by the field-based builders, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Raylib.Multidrop.model;
using Raylib.Multidrop.engine;

namespace Raylib.Multidrop.components.protocol
{
    /// <summary>
    /// 	Class AsciiProtocol to handle basic connectivity. Offset for head-id and prefix appending.
    ///	Responsibile for generating the range of notifications and errors occoring. Implements the prefixes and
    ///	suffixes
    /// </summary>
    public class AsciiProtocol : IDeepClone
    {
        #region protocol characters / string decl
        /// <summary>
        /// Put in front of a command that asks the device for a value; set commands leave it out
        /// and use setSuffix instead.
        /// </summary>
        protected string pollPrefix = "?";
        /// <summary>
        /// Separates the command name from the value being written, as in "2T=5".
        /// </summary>
        protected string setSuffix = "=";
        /// <summary>
        /// A reply that starts with this character, after any NULs and address digits, counts as an
        /// error; see _isError.
        /// </summary>
        protected string errorPrefix = "*";
        protected string errorString = "*Syntax error";
        /// <summary>
        /// Looked for only in replies that already passed IsError, after errorString and
        /// errorStringHeadNumber.
        /// </summary>
        protected string responseTimeoutString = "*RT";
        /// <summary>
        /// A reply that starts with this character is a notification, and GetErrorCode then
        /// searches it for the range and fault markers below; GetDeviceAnswer also starts its
        /// answers with it.
        /// </summary>
        protected string notificationPrefix = "!";
        protected string headLost = "--";
        protected string outOfRangeStringUpper = ">>";
        protected string outOfRangeStringLower = "<<";
        protected string errorStringHeadNumber = "*Head number error";
        /// <summary>
        /// The endurance markers count as over or under range along with the arrow markers in
        /// IsOverRange, IsUnderRange and _isOutOfRangeStatic.
        /// </summary>
        protected string outOfRangeStringUpperEndurance = "HHH";
        protected string outOfRangeStringLowerEndurance = "UUU";
        protected string heaterControlTemperatureOverRange = "CHH";
        protected string heaterControlTemperatureUnderRange = "CUU";
        protected string attenuationToHigh = "AAA";
        protected string internalTemperatureOverRange = "IHH";
        protected string internalTemperatureUnderRange = "IUU";
        #endregion
        /// <summary>
        /// The getters are virtual, but the building and checking methods in this class read the
        /// fields directly and not these properties.
        /// </summary>
        public virtual string PollPrefix { get { return pollPrefix; } }
        public virtual string SetSuffix { get { return setSuffix; } }
        public virtual string ErrorPrefix { get { return errorPrefix; } }
        public virtual string ErrorString { get { return errorString; } }
        public virtual string NotificationPrefix { get { return notificationPrefix; } }
        public virtual string HeadLost { get { return headLost; } }
        public virtual string OutOfRangeStringUpper { get { return outOfRangeStringUpper; } }
        public virtual string OutOfRangeStringLower { get { return outOfRangeStringLower; } }
        public virtual string ErrorStringHeadNumber { get { return errorStringHeadNumber; } }
        public virtual string OutOfRangeStringUpperEndurance { get { return outOfRangeStringUpperEndurance; } }
        public virtual string OutOfRangeStringLowerEndurance { get { return outOfRangeStringLowerEndurance; } }
        public virtual string HeaterControlTemperatureOverRange { get { return heaterControlTemperatureOverRange; } }
        public virtual string HeaterControlTemperatureUnderRange { get { return heaterControlTemperatureUnderRange; } }
        public virtual string AttenuationToHigh { get { return attenuationToHigh; } }
        public virtual string InternalTemperatureOverRange { get { return internalTemperatureOverRange; } }
        public virtual string InternalTemperatureUnderRange { get { return internalTemperatureUnderRange; } }

        /// <summary>
        /// Only a value above zero is written into outgoing strings; zero or below leaves the head
        /// number out.
        /// </summary>
        public int HeadID { get { return _headID; } set { this._headID = value; } }
        /// <summary>
        /// Values 0 to 999 are written as a three-digit prefix and also shift the reply checks by
        /// three characters; any other value turns both off.
        /// </summary>
        public int MultidropAddress { get { return _multidropID; } set { this._multidropID = value; } }

        private int _multidropID;
        private int _headID;

        //builder is a member to optimize the performance
        private StringBuilder sb = new StringBuilder();
        /// <summary>
        /// A one-element array holds the default char, NUL, so TrimStart with it removes only
        /// leading NUL characters.
        /// </summary>
        private char[] nullTrim = new char[1];

        #region constructors
        /// <summary>
        /// -1 for both means that no address or head number is added and that replies are checked
        /// from their first character.
        /// </summary>
        public AsciiProtocol()
        {
            _multidropID = -1;
            _headID = -1;
        }
        /// <summary>
        /// 	Initializes a new instance of the <see cref="AsciiProtocol"/> class. multidrop and headID are adressing a particular head.
        /// If multidrop is set to -1 then only headID is used. If multidrop is -1 and headID is -1 then no multidrop
        ///	adresses is adjusted. This is then considered to be the case for addressing a slave multidrop unit with a implicit multidrop id. e.g. serial interface.
        /// </summary>
        /// <param name='MultidropID'>
        /// 	Multidrop ID.
        /// </param>
        /// <param name='HeadID'>
        /// 	Head I.
        /// </param>
        public AsciiProtocol(int MultidropID, int HeadID)
        {
            // Goes through the virtual Setup, so an override in a subclass runs here.
            this.Setup(MultidropID, HeadID);
        }
        #endregion
        #region command string formatting methods
        /// <summary>
        /// Poll form with no address at all: "T" gives "?T".
        /// </summary>
        public virtual string GetCommand(string ascii_command)
        {
            return pollPrefix + ascii_command;
        }
        /// <summary>
        /// The head number goes between the prefix and the command with no padding: head 12 and "T"
        /// give "?12T".
        /// </summary>
        public virtual string GetCommand(int headID, string ascii_command)
        {
            return pollPrefix + headID + ascii_command;
        }
        /// <summary>
        /// Head 2, multidrop 5 and "T" give "005?2T"; a head of zero or below is dropped, giving
        /// "005?T". The multidrop id always goes through PadMultidropID, so a negative id throws
        /// here.
        /// </summary>
        public virtual string GetCommand(int headID, int multidropID, string ascii_command)
        {
            if (headID > 0)
            {
                return PadMultidropID(multidropID) + GetCommand(headID, ascii_command);
            }
            else
            {
                return PadMultidropID(multidropID) + GetCommand(ascii_command);
            }
        }

        /// <summary>
        /// Zero-pads to exactly three digits: 7 gives "007", 42 gives "042" and 123 stays "123".
        /// Negative values, and values of 1000 or more, throw ArgumentOutOfRangeException.
        /// </summary>
        public virtual string PadMultidropID(int multidropID)
        {
            if (multidropID >= 1000) throw new ArgumentOutOfRangeException("only three digits for multidrop id allowed");
            else if (multidropID >= 100) return multidropID.ToString();
            else if (multidropID >= 10) return "0" + multidropID;
            else if (multidropID >= 0) return "00" + multidropID;
            else if (multidropID < 0) throw new ArgumentOutOfRangeException("multidrop address must be greater or equal to zero");
            else throw new NotImplementedException("unreachable path has been reached.");
        }

        public virtual string SetCommand(int headID, string ascii_command, int value)
        {
            return SetCommand(headID, ascii_command, value.ToString());
        }

        public virtual string SetCommand(int headID, string ascii_command, float value)
        {
            // The invariant culture keeps the decimal separator a dot whatever the machine's culture.
            return SetCommand(headID, ascii_command, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Uses no prefix character and writes the head even when it is zero or negative: head 2,
        /// "T" and "5" give "2T=5".
        /// </summary>
        public virtual string SetCommand(int headID, string ascii_command, string value)
        {
            return headID + ascii_command + setSuffix + value;
        }
        /// <summary>
        /// Puts the padded address in front: multidrop 5 with the same arguments gives "0052T=5".
        /// </summary>
        public virtual string SetCommand(int headID, int multidropID, string ascii_command, string value)
        {
            return PadMultidropID(multidropID) + SetCommand(headID, ascii_command, value);
        }
        public virtual string SetCommand(string ascii_command, string value)
        {
            return ascii_command + setSuffix + value;
        }


        #endregion
        #region validation methods
        protected virtual bool _isError(string value)
        {
            return (value.TrimStart(nullTrim).StartsWith(errorPrefix));
        }


        /// <summary>
        /// With an address, "005*Syntax error" counts as an error because the check starts after
        /// "005". A trimmed reply shorter than three characters never counts as one.
        /// </summary>
        protected virtual bool _isError(string value, bool isMultidrop)
        {
            if (isMultidrop)
            {
                // Leading NUL characters are trimmed first. The first three characters are taken as
                // the padded multidrop address.
                if (value.TrimStart(nullTrim).Length < 3) return false;
                else return (value.TrimStart(nullTrim).Substring(3).StartsWith(errorPrefix));
            }
            return _isError(value);

        }



        protected virtual bool _isNotification(string value)
        {
            return value.TrimStart(nullTrim).StartsWith(notificationPrefix);
        }
        /// <summary>
        /// Works the same way as _isError: "005!T23.5" is a notification only when a multidrop
        /// address is set; without one, the prefix must be the first character after any NULs.
        /// </summary>
        protected virtual bool _isNotification(string value, bool isMultidrop)
        {
            if (isMultidrop)
            {
                string trimmed = value.TrimStart(nullTrim);
                if (trimmed.Length < 3) return false;
                return trimmed.Substring(3).StartsWith(notificationPrefix);
            }
            return _isNotification(value);
        }

        /// <summary>
        /// Covers only the arrow and endurance markers, not the heater, internal temperature or
        /// attenuation ones, and finds them anywhere in the reply.
        /// </summary>
        protected virtual bool _isOutOfRangeStatic(string value)
        {
            if (value.Contains(outOfRangeStringLower) || value.Contains(outOfRangeStringUpper) || value.Contains(outOfRangeStringUpperEndurance) || value.Contains(outOfRangeStringLowerEndurance))
            {
                return true;
            }

            return false;
        }
        #endregion
        #region value extraction methods

        /// <summary>
        /// 	Extracts the result from the device
        /// </summary>
        /// <returns>
        /// 	The result.
        /// </returns>
        /// <param name='value'>
        /// 	By reference string parameter that is operated on. Receives the extracted value.
        /// </param>
        /// <param name='cmdString'>
        /// 	The identifier of the variable to extract.
        /// </param>
        public virtual bool ExtractResult(ref string value, String cmdString)
        {
            // The error test here is the one-argument form, which looks at the first character
            // after leading NULs whatever the multidrop address is. Errors and empty replies
            // return false and leave value unchanged.
            if (_isError(value) || value.Length == 0) return false;
            //Ugly hack for FW built version. The FW from SF filled missing command responses with the built date. The problem was fixed but some devices are still in the field.
            if (cmdString.Contains("CC") && !cmdString.Contains("CCM") && value.Contains("!CC"))
            {
                value = "berlin";
                return true;
            }

            // The value is whatever follows the first occurrence of the command name: reply
            // "!T23.5" with "T" gives "23.5", and reply "!T" gives an empty string. A reply
            // without the name returns false and keeps value.
            int commandIndex = value.IndexOf(cmdString);
            if (commandIndex >= 0 && (commandIndex + cmdString.Length) < value.Length)
            {
                value = value.Substring(commandIndex + cmdString.Length);
                return true;
            }
            else if (commandIndex >= 0 && (commandIndex + cmdString.Length) == value.Length)
            {
                value = string.Empty;
                return true;
            }
            return false;
        }
        #endregion
        #region delegate return type helper methods

        /// <summary>
        /// Builds one poll string per command, in input order, with the head but with no multidrop
        /// address.
        /// </summary>
        protected virtual string[] _getCommandList(int headID, List<string> commandStrings)
        {
            String[] returnCommands = new String[commandStrings.Count];
            for (int i = 0; i < commandStrings.Count; i++)
            {
                returnCommands[i] = GetCommand(headID, (commandStrings[i]));
            }
            return returnCommands;
        }

        protected virtual string[] _getCommandList(List<string> commandStrings)
        {
            String[] returnCommands = new String[commandStrings.Count];
            for (int i = 0; i < commandStrings.Count; i++)
            {
                returnCommands[i] = GetCommand((commandStrings[i]));
            }
            return returnCommands;
        }
        #endregion
        /// <summary>
        /// Adds the head in every case, unlike the field-based AddHeadID, which skips zero and
        /// below.
        /// </summary>
        protected virtual string AddHeadID(int headID, string ascii_command)
        {
            return headID + ascii_command;
        }

        /// <summary>
        /// Returns false together with the matching code when a known marker is found. Error
        /// replies are checked for syntax, then head number, then timeout text. Notification
        /// replies are checked for over range, under range, head lost, heater, internal temperature
        /// and then attenuation, and the first match decides the code. A reply that matches no
        /// marker returns true with ResponseErrorType.NULL.
        /// </summary>
        public virtual bool GetErrorCode(string response, out ResponseErrorType errorCode)  
        {
            bool returnValue = true;
            errorCode = ResponseErrorType.NULL;
            // IsError and IsNotification use the instance's multidrop address, so they skip the
            // first three characters when an address is set.
            if (IsError(response))
            {
                if (response.Contains(errorString)) { errorCode = ResponseErrorType.SYNTAX_ERROR; returnValue = false; }
                else if (response.Contains(errorStringHeadNumber)) { errorCode = ResponseErrorType.HEADNUMBER_ERROR; returnValue = false; }
                else if (response.Contains(responseTimeoutString)) { errorCode = ResponseErrorType.RESPONSE_TIMEOUT; returnValue = false; }
            }
            else if (IsNotification(response))
            {
                if (IsOverRange(response)) { errorCode = ResponseErrorType.OVER_RANGE; returnValue = false; }
                else if (IsUnderRange(response)) { errorCode = ResponseErrorType.UNDER_RANGE; returnValue = false; }
                else if (IsHeadLost(response)) { errorCode = ResponseErrorType.HEAD_LOST; returnValue = false; }
                else if (IsHeaterOverRange(response)) { errorCode = ResponseErrorType.HEATER_OVER_RANGE; returnValue = false; }
                else if (IsHeaterUnderRange(response)) { errorCode = ResponseErrorType.HEATER_UNDER_RANGE; returnValue = false; }
                else if (IsInternalOverRange(response)) { errorCode = ResponseErrorType.INTERNAL_OVER_RANGE; returnValue = false; }
                else if (IsInternalUnderRange(response)) { errorCode = ResponseErrorType.INTERNAL_UNDER_RANGE; returnValue = false; }
                else if (IsAttenuation(response)) { errorCode = ResponseErrorType.ATTENUATION_ERROR; returnValue = false; }
                else returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Both markers are matched anywhere in the reply, not only at its start.
        /// </summary>
        public virtual bool IsUnderRange( string response)
        {
            return (response.Contains(outOfRangeStringLower) || response.Contains(outOfRangeStringLowerEndurance));
        }
        public virtual bool IsHeaterUnderRange(string response)
        {
            return (response.Contains(heaterControlTemperatureUnderRange));   
        }

        public virtual bool IsHeaterOverRange(string response)
        {
            return (response.Contains(heaterControlTemperatureOverRange));
        }

        internal virtual bool IsInternalUnderRange(string response)
        {
            return (response.Contains(internalTemperatureUnderRange));
        }

        internal virtual bool IsInternalOverRange(string response)
        {
            return (response.Contains(internalTemperatureOverRange));
        }

        internal virtual bool IsAttenuation(string response)
        {
            return response.Contains(attenuationToHigh);
        }

        internal virtual bool IsHeadLost( string response)
        {
            return (response.Contains(headLost));
        }


        internal virtual bool IsOverRange( string response)
        {
            return (response.Contains(outOfRangeStringUpper) || response.Contains(outOfRangeStringUpperEndurance));
        }

        /// <summary>
        /// Builds a notification-style answer: "T" and 23.46 give "!T23.5". The number is formatted
        /// with one decimal in the current culture, and then every comma in the builder, including
        /// any in rawCommand, becomes a dot.
        /// </summary>
        public virtual string GetDeviceAnswer(string rawCommand, double value)
        {
            sb.Clear();
            sb.Append(notificationPrefix);
            sb.Append(rawCommand);
            sb.AppendFormat("{0:F1}", value);
            sb.Replace(',', '.');
            return sb.ToString();
        }

        /// <summary>
        /// Only stores the two values; the strings built later read them.
        /// </summary>
        public virtual void Setup(int MultidropID, int HeadID)
        {
            this._multidropID = MultidropID;
            this._headID = HeadID;
        }

        /// <summary>
        /// Returns only the address part: multidrop 5 and head 2 give "0052", and with both turned
        /// off the result is an empty string.
        /// </summary>
        public virtual string EmptyString()
        {
            sb.Clear();
            AddMultidropId();
            AddHeadID();
            return sb.ToString();
        }

        

        /// <summary>
        /// The prefix sits between the address and the head: multidrop 5, head 2 and "T" give
        /// "005?2T"; with the default -1 values the result is "?T".
        /// </summary>
        public virtual string PollString(string ascii_command)
        {
            sb.Clear();
            AddMultidropId();
            sb.Append(pollPrefix);
            AddHeadID();
            sb.Append(ascii_command);
            return sb.ToString();
        }

        protected void AddHeadID()
        {
            if (isTargetHead(_headID))
            {
                this.sb.Append(_headID);
            }
        }

        /// <summary>
        /// Only addresses from 0 to 999 are written, so PadMultidropID's exceptions cannot be
        /// reached from this method.
        /// </summary>
        protected virtual void AddMultidropId()
        {
            if (isMultidrop(_multidropID))
            {
                sb.Append(PadMultidropID(_multidropID));
            }
        }

        /// <summary>
        /// Uses no prefix character: multidrop 5, head 2, "T" and "1" give "0052T=1". An empty
        /// value also leaves out the suffix, giving "0052T".
        /// </summary>
        public virtual string SetString(string ascii_command, string value)
        {
            sb.Clear();
            AddMultidropId();
            AddHeadID();
            sb.Append(ascii_command);
            if (value != "" && value != String.Empty)
            {
                sb.Append(setSuffix);
                sb.Append(value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gives the same string as SetString with an empty value.
        /// </summary>
        internal virtual string Set(string ascii_command)
        {
            sb.Clear();
            AddMultidropId();
            AddHeadID();
            sb.Append(ascii_command);
            return sb.ToString();
        }

        public virtual bool IsError(string value)
        {
            return _isError(value, isMultidrop(_multidropID));
        }
        public virtual bool IsNotification(string value)
        {
         
            return _isNotification(value, isMultidrop(_multidropID));
        }

        /// <summary>
        /// Zero, like -1, makes AddHeadID leave the head out.
        /// </summary>
        public void DisableHeadID()
        {
            HeadID = 0;
        }

        /// <summary>
        /// Makes one PollString per command, in order, each with the current address and head.
        /// </summary>
        public virtual string[] pollStringList(List<string> rawCommands)
        {
            string[] result = new string[rawCommands.Count];
            for (int i = 0; i < rawCommands.Count; i++)
            {
                result[i] = PollString(rawCommands[i]);
            }
            return result;
        }

        private bool isTargetHead(int headID)
        {
            return (headID > 0);
        }

        /// <summary>
        /// Accepts the same 0 to 999 range that PadMultidropID accepts.
        /// </summary>
        private bool isMultidrop(int multidropID)
        {
            return (multidropID >= 0 && multidropID < 1000);
        }

        /// <summary>
        /// The copy is a plain AsciiProtocol carrying only the two addresses. It gets its own
        /// builder, and its marker strings take their default values.
        /// </summary>
        public virtual object DeepClone()
        {
            return new AsciiProtocol() { _headID = this._headID, _multidropID = this._multidropID };
        }

        /// <summary>
        /// Unlike IsError, this ignores the multidrop address and finds the range markers anywhere
        /// in the reply.
        /// </summary>
        internal virtual bool IsOutOfRange(string response)
        {
            return _isOutOfRangeStatic(response);
        }
    }
}
