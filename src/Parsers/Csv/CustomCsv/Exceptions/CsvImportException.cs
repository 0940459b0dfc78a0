using System;
using System.Runtime.Serialization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions
{
    /// <summary>
    /// Exception types for problems in the configuration provided to the CSV parser.
    /// </summary>
    [Serializable()]
    public class CsvConfigurationException : Exception
    {
        /// <summary> Creates a new CsvConfigurationException. </summary>
        public CsvConfigurationException() { }

        /// <summary>
        /// Constructor that takes an exception message.
        /// </summary>
        public CsvConfigurationException(string message) : base(message) { }

        /// <summary>
        /// Constructor that takes an exception message as well as an inner exception.
        /// </summary>
        public CsvConfigurationException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructor needed for serialization.
        /// </summary>
        protected CsvConfigurationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Exception Types indicating a problem while CSV import in executing.
    /// </summary>
    [Serializable()]
    public class CsvFlowException : Exception
    {
        /// <summary>
        /// Creates a new CsvFlowException.
        /// </summary>
        public CsvFlowException() { }

        /// <summary>
        /// Constructor that takes an exception message.
        /// </summary>
        public CsvFlowException(string message) : base(message) { }

        /// <summary>
        /// Constructor that takes an exception message as well as an inner exception.
        /// </summary>
        public CsvFlowException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructor needed for serialization.
        /// </summary>
        protected CsvFlowException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
