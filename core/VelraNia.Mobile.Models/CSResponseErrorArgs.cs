using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Carries no data beyond EventArgs.
	/// </summary>
	public class CSResponseErrorArgs : EventArgs
	{
	}
}
