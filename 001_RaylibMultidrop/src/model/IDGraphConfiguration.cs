/*
 * Identifies a graph configuration by a content string and an optional Type; constructors given no
 * ID generate a fresh one.
 */
using System;

namespace Raylib.Multidrop.model {
     [Serializable]
     internal class IDGraphConfiguration : GraphConfiguration
     {
          public string ContentID { get; set; }
          public Type type { get; set; }

          public IDGraphConfiguration(string ContentID)
          {
               this.ContentID = ContentID;
          }
          /// <summary>
          /// Format "N" gives 32 hex digits without hyphens.
          /// </summary>
          public IDGraphConfiguration() : this( Guid.NewGuid().ToString("N") )
          {
          }

          public IDGraphConfiguration(Type type) : this()
          {
               this.type = type;
          }

          /// <summary>
          /// Null converts to false, so a reference can be tested with if (config).
          /// </summary>
          public static implicit operator bool(IDGraphConfiguration d) { return !(d is null); }
     }
}
