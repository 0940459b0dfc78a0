using System;
using Xunit;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Options
{
	/// <summary>
	/// A test of the settings folders, whose paths the code builds with backslashes: off Windows it needs
	/// Mono's path mapping (MONO_IOMAP=all, as .ci/run sets it), else it is skipped.
	/// </summary>
	public sealed class IomapFactAttribute : FactAttribute
	{
		public IomapFactAttribute()
		{
			Skip = IomapTheoryAttribute.SkipReason();
		}
	}

	public sealed class IomapTheoryAttribute : TheoryAttribute
	{
		public IomapTheoryAttribute()
		{
			Skip = SkipReason();
		}

		internal static string SkipReason()
		{
			return Environment.OSVersion.Platform == PlatformID.Unix && Environment.GetEnvironmentVariable( "MONO_IOMAP" ) == null ? "needs MONO_IOMAP=all" : null;
		}
	}
}
