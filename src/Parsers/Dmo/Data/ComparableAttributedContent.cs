/*
 * Pairs a content object of reference type T with a map from attribute names to positional
 * strings, and defines equality and hashing over both. Two instances are equal when their contents
 * are equal and their attribute texts match, wherever those texts came from. DmoFeature,
 * DmoFeatureActual, DmoTolerance and DmoMeasurementValue each wrap one instance and expose its
 * Content through a typed property.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data
{
	public sealed class ComparableAttributedContent<T>
		where T: class
	{
		public T Content { get; set; }

		/// <summary>
		/// The private setter keeps the dictionary created in the constructor as the only one, but
		/// callers can still add and remove its entries.
		/// </summary>
		public Dictionary<string, IPositionalString> AttributeMappings { get; private set; }

		public DmoOutput BackRef { get; set; }

		public ComparableAttributedContent()
		{
			AttributeMappings = new Dictionary<string, IPositionalString>();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var casted = obj as ComparableAttributedContent<T>;
			if (casted == null)
			{
				return false;
			}

			if (!((object)Content).Equals(casted.Content))
			{
				return false;
			}

			if (AttributeMappings.Count != casted.AttributeMappings.Count)
			{
				return false;
			}

			// Equal counts plus every key of this map being found in the other means the key sets
			// are identical. Values are compared as text from GetValue, so any position
			// information an IPositionalString carries plays no part.
			foreach (KeyValuePair<string, IPositionalString> pair in AttributeMappings)
			{
				IPositionalString otherValue = null;
				if (!casted.AttributeMappings.TryGetValue(pair.Key, out otherValue))
				{
					return false;
				}

				if (pair.Value.GetValue() != otherValue.GetValue())
				{
					return false;
				}
			}

			return true;
		}

		public bool Equals(ComparableAttributedContent<T> other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}

			// Two null contents count as equal. Exactly one null content, or two unequal non-null
			// contents, make the instances differ.
			if (!ReferenceEquals(Content, null) || !ReferenceEquals(other.Content, null))
			{
				if (ReferenceEquals(Content, null) || ReferenceEquals(other.Content, null) || !Content.Equals(other.Content))
				{
					return false;
				}
			}

			if (AttributeMappings.Count != other.AttributeMappings.Count)
			{
				return false;
			}

			foreach (KeyValuePair<string, IPositionalString> pair in AttributeMappings)
			{
				IPositionalString otherValue = null;
				if (!other.AttributeMappings.TryGetValue(pair.Key, out otherValue))
				{
					return false;
				}

				if (pair.Value.GetValue() != otherValue.GetValue())
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			int attributeMappingsHash = 0;
			foreach (KeyValuePair<string, IPositionalString> pair in AttributeMappings)
			{
				// Value hashes come from the string values, which is what Equals compares.
				attributeMappingsHash = attributeMappingsHash ^ pair.Key.GetHashCode() ^ (pair.Value.GetValue() ?? string.Empty).GetHashCode();
			}

			// Because XOR is commutative, maps holding the same entries hash alike whatever order
			// the dictionary enumerates them in.
			return Content.GetHashCode() ^ attributeMappingsHash;
		}
	}
}
