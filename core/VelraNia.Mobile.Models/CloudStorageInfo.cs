using System;

namespace VelraNia.Mobile.Models
{
    public class CloudStorageInfoModel
    {
        /// <summary>
        /// The domain/container on which Azure storage can be reached.
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// A token used to authenticate the device to the storage API
        /// </summary>
        public string SASToken { get; set; }

        /// <summary>
        /// The top-level storage location which the SASToken relates to
        /// </summary>
        public string ContainerName { get; set; }

        /// <summary>
        /// A DateTime with no offset; its Kind is whatever the setting code uses.
        /// </summary>
        public DateTime RetrivalDate { get; set; }
    }
}
