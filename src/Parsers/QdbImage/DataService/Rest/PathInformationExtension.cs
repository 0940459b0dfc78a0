using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.QdbImage.DataService.Rest
{
	public static class PathInformationExtension
	{
		/// <summary>
		/// Puts <paramref name="path"/>, without its first <paramref name="skip"/> elements, below
		/// <paramref name="target"/>; e.g. target /T, path /A/B and skip 1 give /T/B.
		/// </summary>
		public static PathInformation Combine(PathInformation target, PathInformation path, int skip)
		{
			return PathInformation.Combine(target, path.SubPath(skip));
		}
	}
}
