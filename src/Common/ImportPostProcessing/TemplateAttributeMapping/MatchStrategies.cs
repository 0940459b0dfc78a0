/*
 * Two ways of matching: exact equality or wildcard patterns.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping {

	public enum MatchStrategies {
		Equality,
		Wildcard
	}
}
