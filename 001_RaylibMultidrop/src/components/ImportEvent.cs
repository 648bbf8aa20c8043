/*
 * Carries a raw value to an event handler and returns its mapped result.
 */
using System;

namespace Raylib.Multidrop.components
{
    class ImportEvent : EventArgs
    {
        public object Data { get; set; }

        public object Result { get; set; }
    }
}
