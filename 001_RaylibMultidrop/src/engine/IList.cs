/*
 * Declares an empty generic class that takes two type parameters.
 */
using System.Collections.Generic;

namespace Raylib.Multidrop.engine
{
    class IList<T1, T2>
    {
    }
}
