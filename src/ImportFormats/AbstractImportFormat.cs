/*
 * Describes one import format by an identifier, descriptive information and a priority, and leaves
 * dispatching to subclasses. The constructor rejects a null identifier or null information, and
 * both setters are private, so ToString can hand off to FormatInformation without a null check.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats
{
    public abstract class AbstractImportFormat : IImportFormatDispatcher
    {
        #region Properties
        public string FormatIdentifier { get; private set; }

        /// <summary>
        /// Priority is 0 when the constructor is called without it.
        /// </summary>
        public int Priority { get; private set; }

        public FormatInformation FormatInformation { get; private set; }
        #endregion

        #region Constructors
        protected AbstractImportFormat(string formatIdentifier, FormatInformation formatInformation, int priority = 0)
        {
            if (formatIdentifier == null)
                throw new System.ArgumentNullException("formatIdentifier");
            if (formatInformation == null)
                throw new System.ArgumentNullException("formatInformation");
            FormatIdentifier = formatIdentifier;
            FormatInformation = formatInformation;
            Priority = priority;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each subclass implements how this format is passed to the given dispatch target; the
        /// base adds no behaviour of its own.
        /// </summary>
        abstract public void Dispatch(IImportFormatDispatchTarget importFormatDispatchTarget);

        public override string ToString()
        {
            return FormatInformation.ToString();
        }
        #endregion
    }
}
