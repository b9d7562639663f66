namespace VelraNia.Mobile.Domain
{
    public static class Constants
    {
        public static class Common
        {
            /// <summary>
            /// This is always a lone line feed, whatever the platform, unlike Environment.NewLine.
            /// </summary>
            public const string NewLine = "\n";
            public const string Space = " ";
            public const string CommaSpace = ", ";
        }
    }
}
