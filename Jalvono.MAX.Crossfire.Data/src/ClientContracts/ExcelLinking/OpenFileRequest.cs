/*
 * Request that pairs the caller's environment with the library header of the file to open.
 */
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Crossfire.Data.ClientContracts.ExcelLinking
{
	public class OpenFileRequest
	{
		public ApplicationEnvironmentInfo CurrentEnvironmentInfo { get; set; }
		public LibraryObjectHeader FiletoOpen { get; set; }
	}
}
