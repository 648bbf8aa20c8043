namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// What a poll task is made for: endless polling, a burst or one pass through the commands, and
    /// how it treats retries, delays and timeouts.
    /// </summary>
    public class UserOperation
    {
        public enum ExclusiveOperations { POLL, BURST, ONCE }

        public ExclusiveOperations OpType { get; set; }
        public bool Retry { get; set; }
        public int RetryLimit { get; set; }
        public int MAX_RETRY_COUNT { get; set; }
        public bool Validate { get; set; }
        /// <summary>
        /// Off means the task polls without waiting for the poll interval.
        /// </summary>
        public bool PollDelay { get; set; }
        public bool IgnoreTimeouts { get; set; }
        /// <summary>
        /// Manifest resource name of the device declaration; null or empty means the common
        /// identification commands.
        /// </summary>
        public string DeviceCommandDeclaration { get; set; }

        public UserOperation()
        {
        }

        public UserOperation(ExclusiveOperations opType)
        {
            OpType = opType;
        }
    }
}
