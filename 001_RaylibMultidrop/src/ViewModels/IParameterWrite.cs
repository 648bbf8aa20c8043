using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Writes device parameters; the result tells whether the device took the value.
    /// </summary>
    public interface IParameterWrite
    {
        Task<bool> WriteParameter(CommunicationData data, string value);
        Task<bool> WriteParameter(CommunicationData data, int value);
        Task<bool> WriteParameter(CommunicationData data, float value);
        Task<bool> BatchWriteParameter(IEnumerable<Tuple<CommunicationData, string>> list);
    }
}
