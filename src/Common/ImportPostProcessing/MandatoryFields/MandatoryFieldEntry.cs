/*
 * Describes one configurable mandatory-field check: an expression, the condition to test, the
 * message severity and an active flag.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields
{
    public class MandatoryFieldEntry
    {
        public string FieldExpression { get; set; }

        public FieldProperty FieldProperty { get; set; }

        public ImportMessageType ImportMessageType { get; set; }

        public bool IsActiv { get; set; }
    }
}
