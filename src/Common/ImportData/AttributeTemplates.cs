using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	/// <summary>
	/// Ordered list of name/value pairs. Names may repeat, lookups ignore case, and enumeration
	/// follows insertion order.
	/// </summary>
	public class AttributeTemplates : IEnumerable<KeyValuePair<string, IPositionalString>>
	{
		#region Fields

		private List<KeyValuePair<string, IPositionalString>> _AttributeTemplates = new List<KeyValuePair<string, IPositionalString>>(10);

		#endregion

		#region Methods

		/// <summary>
		/// Adds the key/value pair to the templates.
		/// </summary>
		/// <param name="templateName">the name of the template</param>
		/// <param name="value">the template value</param>
		public void Add(string templateName, IPositionalString value)
		{
			// No duplicate check is made; use Initialize when a name must be unique.
			_AttributeTemplates.Add(new KeyValuePair<string, IPositionalString>(templateName, value));
		}

		/// <summary>
		/// Adds a key/value pair to the templates for each value.
		/// </summary>
		/// <param name="templateName">the name of the templates</param>
		/// <param name="values">the template values</param>
		public void AddRange(string templateName, IEnumerable<IPositionalString> values)
		{
			foreach (IPositionalString value in values)
				_AttributeTemplates.Add(new KeyValuePair<string, IPositionalString>(templateName, value));
		}

		/// <summary>
		/// Removes all templates with the specified name and adds a new one.
		/// </summary>
		/// <param name="templateName">the name of the template</param>
		/// <param name="value">the template value</param>
		public void Replace(string templateName, IPositionalString value)
		{
			// The new template goes to the end of the order, not to the position of the removed
			// one.
			Remove(templateName);
			_AttributeTemplates.Add(new KeyValuePair<string, IPositionalString>(templateName, value));
		}

		/// <summary>
		/// Removes all templates with the specified name.
		/// </summary>
		/// <param name="templateName">the name of the templates to remove</param>
		public void Remove(string templateName)
		{
			// Builds a new list instead of removing in place. An enumerator taken before this call
			// keeps walking the old list and does not throw.
			_AttributeTemplates = _AttributeTemplates.Where(k => !string.Equals(k.Key, templateName, System.StringComparison.OrdinalIgnoreCase)).ToList();
		}

		/// <summary>
		/// Initializes a new template. Throws, if a template with the same name already exists.
		/// </summary>
		/// <param name="templateName">the name of the template</param>
		/// <param name="value">the template value</param>
		public void Initialize(string templateName, IPositionalString value)
		{
			// The check ignores case, so "Name" and "name" count as the same template.
			if (Contains(templateName))
				throw new System.InvalidOperationException(string.Format("Unable to add attribute template with name '{0}': A template with the same name already exists.", templateName));

			_AttributeTemplates.Add(new KeyValuePair<string, IPositionalString>(templateName, value));
		}

		/// <summary>
		/// Returns all templates with the specified name.
		/// </summary>
		/// <param name="templateName">the name of the templates</param>
		/// <param name="values">the found template values</param>
		/// <returns>true, if values are available</returns>
		public bool GetValue(string templateName, out IList<IPositionalString> values)
		{
			var list = new List<IPositionalString>();
			// The list is never null. It is empty when the method returns false.
			values = list;

			bool result = false;
			foreach (var template in _AttributeTemplates.Where(k => string.Equals(k.Key, templateName, System.StringComparison.OrdinalIgnoreCase)))
			{
				list.Add(template.Value);
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Returns whether a template with the specified name exists.
		/// </summary>
		/// <returns>true, if the template exists</returns>
		public bool Contains(string templateName)
		{
			return _AttributeTemplates.Any(k => string.Equals(k.Key, templateName, System.StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Appends the file positions of another position string
		/// </summary>
		/// <param name="templateName">the name of the template that should be extended</param>
		/// <param name="filePositions">the file positions to add to that template</param>
		public void AppendFilePositions(string templateName, IEnumerable<FilePositionInfo> filePositions)
		{
			foreach (var template in _AttributeTemplates.Where(k => string.Equals(k.Key, templateName, System.StringComparison.OrdinalIgnoreCase)))
			{
				template.Value.GetAbsoluteFilePositions().AddRange(filePositions);
				// Only the first template with this name, in insertion order, receives the
				// positions. When no name matches, nothing happens.
				break;
			}
		}

		public IEnumerator<KeyValuePair<string, IPositionalString>> GetEnumerator()
		{
			return _AttributeTemplates.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _AttributeTemplates.GetEnumerator();
		}

		#endregion
	}
}
