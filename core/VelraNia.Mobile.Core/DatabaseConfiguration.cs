/*
 * Holds the database file path passed in at construction, read-only.
 */
using VelraNia.Mobile.Data;

namespace VelraNia.Mobile.Core
{
	public class DatabaseConfiguration
	{
		public string DatabasePath { get; }

		public DatabaseConfiguration(string path)
		{
			DatabasePath = path;
		}
	}
}
