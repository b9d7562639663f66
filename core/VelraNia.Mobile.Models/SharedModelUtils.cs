/*
 * Joins fields with a separator: fields after the first are skipped when blank and trimmed
 * otherwise, and the first is kept as it is.
 */
using System.Linq;
using System.Text;

namespace VelraNia.Mobile.Models
{
	public static class SharedModelUtils
	{
		public static string JoinFields(string joint, params string[] fields)
		{
			var sb = new StringBuilder();

			// The first field is appended untrimmed even when blank, so JoinFields(", ", null,
			// "B") returns ", B".
			if (fields.Length > 0)
				sb.Append(fields[0]);

			foreach (var field in fields.Skip(1).Where(x => !string.IsNullOrWhiteSpace(x)))
			{
				sb.Append(joint);
				sb.Append(field.Trim());
			}

			return sb.ToString();
		}
	}
}
