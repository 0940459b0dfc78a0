/*
 * Wraps an AttributeFallbackValue for editing, passing each property read and write to the wrapped
 * object and raising change notices only when a value actually changes. Value shows the stored
 * text. When the value is flagged as a catalog entry number, the text is instead resolved through
 * the attribute definition for Key and the supplied catalog entries into the entry's display text.
 * RawValue and CatalogEntryNumber expose the unresolved form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	public class TemplateAttributeFallbackValueViewModel : ViewModelBase<AttributeFallbackValue>
	{
		#region Fields
		/// <summary>
		/// The properties below all work on this object; it starts as the instance passed to the
		/// base constructor, but AttributeFallbackValueOrg can replace it.
		/// </summary>
		private AttributeFallbackValue _AttributeFallbackValue;
		#endregion

		/// <summary>
		/// Initialize a new instance of <see cref="TemplateAttributeFallbackValueViewModel"/>.
		/// </summary>
		/// <param name="fallbackValue">The attribute fallback value</param>
		/// <param name="configuration">The attribute configuration</param>
		/// <param name="catalogsEntries">The catalog entries by catalog</param>
		public TemplateAttributeFallbackValueViewModel(AttributeFallbackValue fallbackValue, Configuration configuration, Dictionary<Guid, CatalogEntry[]> catalogsEntries)
			: base(fallbackValue)
		{
			_AttributeFallbackValue = fallbackValue;
			Configuration = configuration;
			CatalogsEntries = catalogsEntries;
		}
		public AttributeFallbackValue AttributeFallbackValueOrg
		{
			get { return _AttributeFallbackValue; }
			set { Set(ref _AttributeFallbackValue, value); }
		}
		public ushort Key
		{
			set
			{
				if (_AttributeFallbackValue.Key == value)
				{
					return;
				}

				_AttributeFallbackValue.Key = value;
				RaisePropertyChanged(nameof(Key));
			}
			get { return _AttributeFallbackValue.Key; }
		}
		public string Value
		{
			set
			{
				if (_AttributeFallbackValue.Value == value)
				{
					return;
				}

				_AttributeFallbackValue.Value = value.ToString(CultureInfo.InvariantCulture);
				RaisePropertyChanged(nameof(Value));
			}
			get
			{
				// Resolution needs a catalog definition for Key, stored text that parses as a
				// short, entries for that catalog, and an entry with that key. For example, stored
				// "3" with an entry keyed 3 shows that entry's text; if any step fails, the stored
				// text is returned unchanged.
				if (IsCatalogEntryNumber)
				{
				    CatalogAttributeDefinition definition = Configuration.GetDefinition(Key) as CatalogAttributeDefinition;
				    if (definition != null)
					{
					    if (short.TryParse(_AttributeFallbackValue.Value, out short entryId)
						    && CatalogsEntries.TryGetValue(definition.Catalog, out CatalogEntry[] catalogEntries))
						{
						    CatalogEntry catalogEntry = catalogEntries.FirstOrDefault(ent => ent.Key == entryId);
						    if (catalogEntry != null)
						    {
							    return catalogEntry.ToString();
						    }
						}
					}
				}

				return _AttributeFallbackValue.Value;
			}
		}
		public string RawValue
		{
			get { return _AttributeFallbackValue.Value; }
		}
		public bool IsActive
		{
			set
			{
				if (_AttributeFallbackValue.IsActive == value)
				{
					return;
				}

				_AttributeFallbackValue.IsActive = value;
				RaisePropertyChanged(nameof(IsActive));
			}
			get { return _AttributeFallbackValue.IsActive; }
		}
		public bool IsCatalogEntryNumber
		{
			set
			{
				if (_AttributeFallbackValue.IsCatalogEntryNumber == value)
				{
					return;
				}

				_AttributeFallbackValue.IsCatalogEntryNumber = value;
				// Value is raised as well, because its displayed text depends on this flag.
				RaisePropertyChanged(nameof(Value));
				RaisePropertyChanged(nameof(IsCatalogEntryNumber));
			}
			get { return _AttributeFallbackValue.IsCatalogEntryNumber; }
		}
		public short CatalogEntryNumber
		{
			get
			{
				if (IsCatalogEntryNumber && short.TryParse(_AttributeFallbackValue.Value, out short catalogEntryNumber))
				{
					return catalogEntryNumber;
				}

				// 0 is returned both when the flag is off and when the stored text is not a valid
				// short, such as "abc" or "40000".
				return 0;
			}
		}

		public Configuration Configuration { get; }

		public Dictionary<Guid, CatalogEntry[]> CatalogsEntries { get; }
	}
}
