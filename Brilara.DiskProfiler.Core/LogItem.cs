namespace Brilara.DiskProfiler
{
    /// <summary>
    /// Class Log item.
    /// Implements the <see cref="IEquatable{LogItem}" />
    /// </summary>
    /// <seealso cref="IEquatable{LogItem}" />
    public record LogItem
    {
        /// <summary>
        /// Both fields are set only in the constructor through private setters, so an item never
        /// changes after creation. Record equality compares these two values.
        /// </summary>
        private string _Message;

        private LogType _LogType;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogItem" /> record.
        /// </summary>
        /// <param name="message">The message.</param>
        public LogItem(string message)
            : this(message, LogType.Info)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogItem" /> record.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="logKind">Kind of the log message.</param>
        public LogItem(string message, LogType logKind)
        {
            // The single-argument constructor passes LogType.Info here.
            Message = message;
            LogKind = logKind;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get => _Message;

            private set => _Message = value;
        }

        /// <summary>
        /// Gets the kind of the log message.
        /// </summary>
        /// <value>The kind of the log message.</value>
        public LogType LogKind
        {
            get => _LogType;

            private set
            {
                _LogType = value;
            }
        }
    }
}
