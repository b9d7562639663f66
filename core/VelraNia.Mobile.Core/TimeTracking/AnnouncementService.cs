/*
 * Keeps one server-provided announcement in the key-value store and answers display questions from
 * that stored state. GetAnnouncementInformation refreshes the state at most once every 12 hours.
 * It writes the availability flag, both URLs, the skip option and the check time. The other
 * methods only read those keys, so before the first successful refresh they return false or null.
 * MarkAnnouncementAsSkipped sets a flag that a later refresh clears whenever either URL changes.
 */
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.WebApi.ClockEvent;
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Core.TimeTracking
{
    public class AnnouncementService : IAnnouncementService
    {
        /// <summary>
        /// Minimum gap between server queries, measured from the stored last-check time.
        /// </summary>
        private const int HoursUntilNextCheck = 12;
        private const string CanViewAnnoucementKey = "CanViewAnnoucementKey";
        private const string HasSkippedAnnoucementKey = "HasSkippedAnnoucementKey";
        private const string CanSkippedAnnoucementKey = "CanSkippedAnnoucementKey";
        private const string ContentUrlAnnoucementKey = "ContentUrlAnnoucementKey";
        private const string ClickThroughUrlAnnoucementKey = "ClickThroughUrlAnnoucementKey";
        private const string LastCheckedAnnoucementKey = "LastCheckedAnnoucementKey";

        private readonly IAnnouncementApi _announcementApi;
        private readonly IKeyValueStore _keyValueStore;

        public AnnouncementService(IAnnouncementApi announcementApi, IKeyValueStore keyValueStore)
        {
            _announcementApi = announcementApi;
            _keyValueStore = keyValueStore;
        }

        public bool ShouldViewAnnouncement()
        {
            // True only when skipping is offered and the user has not skipped yet. With skipping
            // offered and the flag already set, this is false.
            var shouldSkipLogic = _keyValueStore.GetBoolean(CanSkippedAnnoucementKey, false) &&
                                  !_keyValueStore.GetBoolean(HasSkippedAnnoucementKey, false);

            // When skipping is not offered, the skipped flag is ignored and the announcement keeps
            // showing.
            var shouldAlwaysView = !_keyValueStore.GetBoolean(CanSkippedAnnoucementKey, false);

            // Example: with view allowed, skip offered and already skipped, both parts are false
            // and the result is false. With view not allowed, the result is always false.
            return CanViewAnnouncement() && (shouldAlwaysView || shouldSkipLogic);
        }

        public bool CanViewAnnouncement()
           => _keyValueStore.GetBoolean(CanViewAnnoucementKey, false);

        public void MarkAnnouncementAsSkipped()
            => _keyValueStore.Set(HasSkippedAnnoucementKey, true);

        public string GetAnnouncementImage()
            => _keyValueStore.GetString(ContentUrlAnnoucementKey, null);

        public string GetStoreUrl()
            => _keyValueStore.GetString(ClickThroughUrlAnnoucementKey, null);

        /// <summary>
        /// Fixed display size, not taken from the server response.
        /// </summary>
        public int AnnouncementImageHeight => 545;

        public int AnnouncementImageWidth => 327;

        public async Task GetAnnouncementInformation()
        {
            // A missing or unparsable value leaves DateTime.MinValue, so the time check below
            // passes and the server is queried.
            DateTime.TryParse(_keyValueStore.GetString(LastCheckedAnnoucementKey, string.Empty), out var lastCheckedDateTime);

            // Example: last check at 08:00 and now 19:00 gives 20:00 > 19:00, so the method
            // returns without calling the API.
            if (lastCheckedDateTime.AddHours(HoursUntilNextCheck) > DateTime.Now) return;

            var (announcementExist, imageUrl, clickThroughUrl, displaySkipOption) = await _announcementApi.GetAnnoucement();

            // No announcement or an empty URL hides the announcement but still records the check
            // time, so the next query also waits 12 hours. The previously stored URLs are left in
            // place.
            if(!announcementExist || 
               string.IsNullOrEmpty(clickThroughUrl) || 
               string.IsNullOrEmpty(imageUrl))
            {
                _keyValueStore.Set(CanViewAnnoucementKey, false);
                _keyValueStore.Set(LastCheckedAnnoucementKey, DateTime.Now.ToString());
                return;
            }

            // Changed content resets the skip flag, so a user who skipped an earlier announcement
            // sees the new one.
            if (!imageUrl.Equals(_keyValueStore.GetString(ContentUrlAnnoucementKey, null)) ||
                !clickThroughUrl.Equals(_keyValueStore.GetString(ClickThroughUrlAnnoucementKey, null)))
            {
                _keyValueStore.Set(HasSkippedAnnoucementKey, false);
            }

            _keyValueStore.Set(CanViewAnnoucementKey, true);
            _keyValueStore.Set(ClickThroughUrlAnnoucementKey, clickThroughUrl);
            _keyValueStore.Set(ContentUrlAnnoucementKey, imageUrl);
            _keyValueStore.Set(CanSkippedAnnoucementKey, displaySkipOption);
            // The check time is written last, after every other key has been updated.
            _keyValueStore.Set(LastCheckedAnnoucementKey, DateTime.Now.ToString());
        }
    }
}
