/*
 * Maps a time-off policy type to its silhouette icon resource; any type not in the table falls
 * back to the same icon as Paid.
 */
using System.Collections.Generic;
using VelraNia.Mobile.UI.Models;

namespace VelraNia.Mobile.Droid.Extensions
{
    public static class CSTimeOffPolicyTypeExtension
    {
        public static int GetIconId(this CSTimeOffPolicyType type)
        {
            // Rebuilt on every call rather than shared between calls.
            var dict = new Dictionary<CSTimeOffPolicyType, int> {
                { CSTimeOffPolicyType.Paid, Resource.Mipmap.timeoff_silhouette_sick },
                { CSTimeOffPolicyType.FixedPay, Resource.Mipmap.timeoff_silhouette_vacation },
                { CSTimeOffPolicyType.Revenue, Resource.Mipmap.timeoff_silhouette_personal },
                { CSTimeOffPolicyType.Unpaid, Resource.Mipmap.timeoff_silhouette_unpaid },
            };

            if (dict.TryGetValue(type, out var icon))
                return icon;
            else
                return Resource.Mipmap.timeoff_silhouette_sick;
        }
    }
}
