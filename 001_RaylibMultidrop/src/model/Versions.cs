using System;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// The list of released versions, one entry per product id.
    /// </summary>
    [Serializable]
    public class Versions
    {
        public VersionsChange[] changes { get; set; }
    }

    [Serializable]
    public class VersionsChange
    {
        public string id { get; set; }
        public string version { get; set; }
    }
}
