using System;

namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// One element of a chain of responsibility; each element handles a request and hands it on to
    /// its successor.
    /// </summary>
    public class ChainOfResponsibility<T> : IDisposable
    {
        private ChainOfResponsibility<T> successor;

        public ChainOfResponsibility()
        {
        }

        /// <summary>
        /// Returns the successor, so calls can be chained to build a pipeline in order.
        /// </summary>
        public ChainOfResponsibility<T> SetSuccessor(ChainOfResponsibility<T> successor)
        {
            this.successor = successor;
            return successor;
        }

        public ChainOfResponsibility<T> GetSuccessor()
        {
            return successor;
        }

        public bool HasSuccessor()
        {
            return successor != null;
        }

        public virtual void HandleRequest(T requestData)
        {
            if (successor != null)
            {
                successor.HandleRequest(requestData);
            }
        }

        /// <summary>
        /// Disposes the rest of the chain too.
        /// </summary>
        public virtual void Dispose()
        {
            if (successor != null)
            {
                successor.Dispose();
                successor = null;
            }
        }
    }
}
