using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	///     Represents an additional data sources binding to a characteristic
	/// </summary>
	public class AdditionalDataSourceDescriptor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AdditionalDataSourceDescriptor"/> class.
		/// </summary>
		/// <param name="targetCharacteristic">The target characteristic.</param>
		/// <param name="additionalDataSource">The additional data source.</param>
		public AdditionalDataSourceDescriptor( PathInformation targetCharacteristic, IInputSource additionalDataSource )
		{
			TargetCharacteristic = targetCharacteristic;
			AdditionalDataSource = additionalDataSource;
		}

		/// <summary>
		///     The inspection plan characteristic the additional data is bound to.
		/// </summary>
		public readonly PathInformation TargetCharacteristic;

		/// <summary>
		///     The additional data source stream that should be bound to the characteristic
		/// </summary>
		public readonly IInputSource AdditionalDataSource;
	}
}
