using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions
{
	/// <summary>
	/// Picks the description that fits a statement by matching its minor words one by one against
	/// each description's syntax table.
	/// </summary>
	public static class DescriptionAlgorithms
	{
		/// <summary>
		/// Returns false and logs an entry when the type word is missing, a word matches nothing,
		/// or no single best candidate remains; result is then default.
		/// </summary>
		public static bool IdentifyAssignmentCommand<T>(DmoStatement statement, IEnumerable<T> assignmentDescriptions, EnumDmoDefinitionMode mode, string assignmentCategory, ImportLog importLog, out T result) where T : IDmoDefinitionDescription
		{
			List<DmoStatementElement> minors = statement.Minors;

			var relevantDescriptions = assignmentDescriptions;

			for (int i = 0; i < minors.Count; i++)
			{
				// An empty or whitespace minor word is an error at any position, not only the
				// first.
				if (minors[i].PrimaryName == null || string.IsNullOrWhiteSpace(minors[i].PrimaryName.GetValue()))
				{
					importLog.AppendStandardFormatedLogItem(LogState.Error, "Dmis " + assignmentCategory + " definition must specify its type as first minor word of the statement", statement.CurrentLine, null, statement.StatementSource);
					result = default(T);
					return false;
				}

				IPositionalString parameterValue = minors[i].PrimaryName;
				int remainingDescriptionCount;
				// Candidates shrink with each word, so later positions only test descriptions that
				// fit every earlier word.
				relevantDescriptions = FindMatchingDescriptions(i, parameterValue, relevantDescriptions, mode, out remainingDescriptionCount);
				if (remainingDescriptionCount == 0)
				{
					importLog.AppendStandardFormatedLogItem(LogState.Warning, "Unsupported dmis " + assignmentCategory + " definition: the parameter '" + parameterValue + "' is not supported in this context", statement.CurrentLine, null, statement.StatementSource);
					result = default(T);
					return false;
				}
			}

			T selectedDescription;
			if (!FindNearestMatchingDescription(relevantDescriptions, mode, minors.Count, out selectedDescription))
			{
				importLog.AppendStandardFormatedLogItem(LogState.Warning, "Dmis " + assignmentCategory + " assignment has not enough arguments in this context", statement.CurrentLine, null, statement.StatementSource);

				result = default(T);
				return false;
			}

			result = selectedDescription;
			return true;
		}

		/// <summary>
		/// This function selects all definitions, which fit the parameterValue at a given index
		/// </summary>
		private static IEnumerable<T> FindMatchingDescriptions<T>(int index, IPositionalString parameterValue, IEnumerable<T> relevantDescriptions, EnumDmoDefinitionMode mode, out int remainingDescriptionCount) where T : IDmoDefinitionDescription
		{
			var selectedDefinitions = new List<T>(20);
			foreach (var description in relevantDescriptions)
			{
				var syntaxDescription = description.GetSyntaxDescription(mode);
				// A null syntax slot accepts any value, and positions past the end of the table
				// also match. The word is uppercased, so "cart" matches "CART".
				if (syntaxDescription.Length <= index || syntaxDescription[index] == null || syntaxDescription[index] == parameterValue.GetValue().ToUpperInvariant())
				{
					selectedDefinitions.Add(description);
				}
			}

			remainingDescriptionCount = selectedDefinitions.Count;
			return selectedDefinitions;
		}

		/// <summary>
		/// This function returns the most fitting, sufficiently qualified definition.
		/// If there is more than one best fitting definition, this function will return false
		/// </summary>
		private static bool FindNearestMatchingDescription<T>(IEnumerable<T> relevantDescriptions, EnumDmoDefinitionMode mode, int parameterCount, out T selectedDescription) where T : IDmoDefinitionDescription
		{
			// Tiers are tried in order: exact length, longer with only unused trailing slots, then
			// shorter. The first tier that is not empty decides.
			selectedDescription = default(T);

			List<T>[] orderedDescriptions = new List<T>[3];

			orderedDescriptions[0] = new List<T>(4); //Descriptions where the length match exactly the parameter count
			orderedDescriptions[1] = new List<T>(4); //Descriptions which are longer than the parameter count but the extra parameters are unused
			orderedDescriptions[2] = new List<T>(4); //Descriptions which are sufficiently qualified but not the most explicit ones

			foreach (var description in relevantDescriptions)
			{
				if (description.GetSyntaxDescription(mode).Length == parameterCount)
				{
					orderedDescriptions[0].Add(description);
				}
				else if (description.GetSyntaxDescription(mode).Length < parameterCount)
				{
					orderedDescriptions[2].Add(description);
				}
				else if (description.GetSyntaxDescription(mode).Length > parameterCount)
				{
					var extraParametersUnused = true;
					for (int j = parameterCount; j < description.GetSyntaxDescription(mode).Length; j++)
					{
						// A trailing slot counts as unused only if it has no fixed keyword and no
						// mapping, or its mapping is "EvlelixDeviation".
						if (description.GetSyntaxDescription(mode)[j] != null || (description.GetMappingDescription(mode)[j] != null && !description.GetMappingDescription(mode)[j].Equals("EvlelixDeviation")))
						{
							extraParametersUnused = false;
						}
					}

					if (extraParametersUnused)
					{
						orderedDescriptions[1].Add(description);
					}
				}
			}

			foreach (List<T> descriptions in orderedDescriptions)
			{
				if (descriptions.Count == 1)
				{
					selectedDescription = descriptions[0];
					return true;
				}

				// Two or more equal candidates in one tier count as ambiguous, and lower tiers are
				// not tried.
				if (descriptions.Count > 1)
				{
					return false;
				}
			}

			return false;
		}
	}
}
