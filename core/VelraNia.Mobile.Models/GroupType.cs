namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Byte-backed so it matches GroupModel.GroupType. Only Default (0) is named.
	/// </summary>
	public enum GroupType : byte
	{
		Default = 0
	}
}
