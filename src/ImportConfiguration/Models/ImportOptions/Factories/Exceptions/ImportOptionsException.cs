/*
 * Declares an exception derived from ApplicationException, whose three constructors pass the
 * optional message and inner exception unchanged to the base class.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions
{
    public class ImportOptionsException : System.ApplicationException
    {
        public ImportOptionsException()
        {

        }

        public ImportOptionsException(string message)
            : base(message)
        {

        }

        public ImportOptionsException(string message, System.Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
