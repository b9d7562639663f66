namespace VelraNia.Mobile.Droid.Resources.Images
{
    public static class ImageResources
    {
        /// <summary>
        /// Alias for the generated placeholder drawable resource id.
        /// </summary>
        public static int Placeholder_60dp => Resource.Drawable.placeholder;
    }
}
