using System.Collections.Generic;
using System.Text;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// Providing a datamemory for an already existing type, which is impossible in unmanaged languages, but is in C# :D
    /// You may use this to append a mark of length or any other data within the stringbuilder
    /// </summary>
    public static class StringBuilderExtension
    {
        /// <summary>
        /// The weak table keys on the builder instance, so a tag disappears with its builder and
        /// never keeps it alive.
        /// </summary>
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<StringBuilder,object> storage = new System.Runtime.CompilerServices.ConditionalWeakTable<StringBuilder, object>();
        
        /// <summary>
        /// Returns 0 when nothing was stored, which cannot be told apart from a tag of 0.
        /// </summary>
        public static int GetLengthTag(this StringBuilder sb)
        {
            object result = 0;
            if(storage.TryGetValue(sb, out result))
            {
                return (int)result;
            }

            return 0;
        }

        /// <summary>
        /// True only when a mark exists and nothing has been appended or removed since it was
        /// taken.
        /// </summary>
        public static bool IsLengthMarkStillValid(this StringBuilder sb)
        {
            object result = 0;
            return storage.TryGetValue(sb, out result) && (int)result == sb.Length;
        }

        public static void SetLengthTag(this StringBuilder sb, int value)
        {
            object result = 0;
            if (storage.TryGetValue(sb, out result))
            {
                // Add throws on an existing key, so an old entry is removed first.
                storage.Remove(sb);
            }

            storage.Add(sb, value);
        }
        
        public static void MarkLength(this StringBuilder sb)
        {
            object result = 0;
            if (storage.TryGetValue(sb, out result))
            {
                storage.Remove(sb);
            }

            storage.Add(sb, sb.Length);
        }
    }
}
