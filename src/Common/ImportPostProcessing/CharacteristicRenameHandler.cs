/*
 * Rewrites a characteristic name with a rule expression evaluated by the system expression engine,
 * where the variable Value holds the original text next to the standard system variables. An empty
 * rule or an empty result returns the input unchanged. The first exception from evaluation marks
 * the rule invalid for the life of the instance, and from then on every call returns the input
 * unchanged.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
	public class CharacteristicRenameHandler
	{
		#region Static Fields
		private static readonly SystemVarCollection _SystemVars = SystemVarCollectionHelper.CreateStandardCollection();

		#endregion

		#region Fields
		/// <summary>
		/// Set on the first evaluation failure and never reset, so a bad rule is only tried once
		/// per instance.
		/// </summary>
		private bool _MpNameRuleInvalid;
		private readonly string _MpNameRule;

		#endregion

		#region Constructor

		public CharacteristicRenameHandler(string mpNameRule)
		{
			_MpNameRule = mpNameRule;
		}

		#endregion

		#region Public Methods and Operators
		public IPositionalString ApplyTruncationRule(IPositionalString value)
		{
			if (!string.IsNullOrEmpty(_MpNameRule) && !_MpNameRuleInvalid)
			{
				try
				{
					var characteristicVars = new SystemVarCollection
					{
						new SimpleSystemVar("Value", SystemVarDataType.String, value.GetValue())
					};
					var customCharacteristicVarCollection = new CompoundSystemVarCollection(characteristicVars, _SystemVars);
					// Convert.ToString turns a null result into an empty string, which then falls
					// through to returning the original value.
					var modifiedName = Convert.ToString(SystemExpressionEngine.ThreadInstance.ParseAndEval(customCharacteristicVarCollection, null, _MpNameRule));
					if (!string.IsNullOrEmpty(modifiedName))
					{
						return new BasicPositionalString(modifiedName, value);
					}
				}
				catch (Exception)
				{
					_MpNameRuleInvalid = true;
				}
			}

			return value;
		}

		#endregion

	}
}
