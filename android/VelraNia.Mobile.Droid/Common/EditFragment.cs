/*
 * Base for edit screens, reporting whether unsaved changes exist.
 */
using AndroidX.Fragment.App;

namespace VelraNia.Mobile.Droid.Common
{
	public abstract class EditFragment : Fragment
	{
		public abstract bool HasChanges { get; }
	}
}
