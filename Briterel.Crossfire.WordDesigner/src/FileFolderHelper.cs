/*
 * Deletes a directory tree or a single file, retrying up to five times with a one-second sleep
 * after each failed attempt; the last failure is swallowed.
 */
using System.IO;
using System.Threading;

namespace Briterel.Crossfire.WordDesigner
{
	public class FileFolderHelper
	{
		public static void DeleteDirectory(string path)
		{
			for (int i = 0; i < 5; i++)
			{
				try
				{
					Directory.Delete(path, true);
				}
				catch
				{
					Thread.Sleep(1000);
					continue;
				}
				break;
			}
		}

		public static void DeleteFile(string path)
		{
			for (int i = 0; i < 5; i++)
			{
				try
				{
					File.Delete(path);
				}
				catch
				{
					Thread.Sleep(1000);
					continue;
				}
				break;
			}
		}
	}
}
