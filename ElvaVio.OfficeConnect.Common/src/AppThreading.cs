/*
 * Fixed limits for the number of parallel web requests and for general thread counts.
 */
namespace ElvaVio.OfficeConnect.Common
{
	public static class AppThreading
	{
		public static int MaxParallelWebRequests => 5;
		public static int GeneralMaxThreadCount => -1;
	}
}
