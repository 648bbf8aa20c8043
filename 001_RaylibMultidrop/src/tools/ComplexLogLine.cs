/*
 * A log entry that counts repeats of the same message. Equals compares only the text,
 * AddRepetition raises the count and can move the timestamp, and ToString adds a localized repeat
 * suffix once the count is above one.
 */
using System;
using Raylib.Multidrop.Properties;

namespace Raylib.Multidrop.tools
{
    public class ComplexLogLine
    {
        protected DateTime dateTime;
        protected string logLine = string.Empty;
        protected int repetition = 1;

        public ComplexLogLine(string logLine)
        {
            this.logLine = logLine;
            this.dateTime = DateTime.Now;
        }

        public void AddRepetition()
        {
            repetition++;
        }

        public void AddRepetition(DateTime updatedTime)
        {
            dateTime = updatedTime;
            repetition++;
        }

        public override string ToString()
        {
            if (repetition == 1)
                return dateTime.ToLongTimeString() + " " + logLine;
            // For a message seen three times, the count 3 fills the format's placeholder.
            return dateTime.ToLongTimeString() + " " + logLine + String.Format(Strings.Logline_LoglineRepetition, repetition);
        }

        public bool Equals(string other)
        {
            return other == logLine;
        }
    }
}
