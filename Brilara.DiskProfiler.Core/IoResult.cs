namespace Brilara.DiskProfiler
{
    /// <summary>
    /// Result of an asynchronous operation.
    /// </summary>
    public sealed class IoResult
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IoResult" /> class.
        /// </summary>
        public IoResult(bool result, string? error)
        {
            // A failure text is stored in Message. The parameterless form gives Result false with
            // no message.
            Result = result;
            Message = error;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IoResult" /> class
        /// using a <see cref="IoResult.Result" /> value.
        /// </summary>
        public IoResult() : this(false, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IoResult" /> class
        /// using a <see cref="IoResult.Result" /> value.
        /// </summary>
        public IoResult(bool result) : this(result, null)
        { }

        #endregion Constructors

        #region Class properties

        /// <summary>
        /// Gets or sets whether the operation was successful or not.
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Gets or sets an optional error message (if operation was not successful).
        /// </summary>
        public string? Message { get; set; }
        #endregion Class properties
    }
}
