using Raylib.Multidrop.model;

using System;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// Adding new functionality to the Versions type to check if the provided version is superseeded by a new one
    /// on the remote server.
    /// </summary>
    static class VersionsExtensions
    {
        /// <summary>
        /// Only the "DTMD6" key is looked at; any other key returns false.
        /// </summary>
        internal static bool HasNewVersion(this Versions data, string key, Version current = null)
        {
            foreach (var item in data.changes)
            {
                switch(key)
                {
                    case "DTMD6":
                        if (item.id == key)
                        {
                            var remoteVersion = Version.Parse(item.version);
                            // A null current compares lower than any version, so any entry then
                            // counts as newer.
                            return remoteVersion.CompareTo(current) > 0;
                        }
                        break;
                }
            }

            return false;
        }
    }
}
