using System.Windows;
using System.Threading;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Base type to represent an operations assistant inside the software.
    /// </summary>
    abstract class AssistantViewModelCommons : ViewModelCommons
    {
        /// <summary>
        /// Not tied to cts, so cancelling cts does not reach this token unless it is assigned from
        /// cts.Token.
        /// </summary>
        protected CancellationToken token;
        protected CancellationTokenSource cts = new CancellationTokenSource();
    }
}
