/*
 * Abstracts an import input. IInputSource gives the parts of its path, its timestamps, its content
 * as a stream or bytes, and a reservation. IInputVolume resolves a path to a source, which Exists
 * is documented to use.
 */
using System;
using System.IO;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources {

	public interface IInputSource {
		IInputVolume GetVolume();

		string GetSourceFullName();
		string GetSourceDirectory();
		string GetSourceName();
		string GetSourceExtension();
		string GetSourceBaseName();
		DateTime GetSourceLastWriteTime();
		DateTime GetSourceCreationTime();

		Stream GetInputAsStream();
		byte[] GetInputAsByteArray();
		Reservation ReserveSource();

		/// <summary>		
		/// This is a convience method that calls GetVolume().GetSourceFor(GetSourceFullName()).Exists()
		/// </summary>
		bool Exists();
	}

	public interface IInputVolume {
		IInputSource GetSourceFor(string path);
	}
}
