// Stand-in for the maker's REST API (Zenlelio.WELVIREL.PiWeb.Api.Rest): which raw-data targets a read covers.
namespace Zenlelio.WELVIREL.PiWeb.Api.Rest {
	using System;

	[Flags]
	public enum RawDataTargetTypes {
		None = 0,
		Part = 1,
		Characteristic = 2,
		Measurement = 4,
		Value = 8,
		All = Part | Characteristic | Measurement | Value
	}
}
