namespace VelraNia.Mobile.Services.Permissions
{
    public class PermissionRequest
    {
        /// <summary>
        /// Both values are fixed at construction, since the properties have no setters.
        /// </summary>
        public PermissionRequest(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }

        public string Message { get; }
    }
}
