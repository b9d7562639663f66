/*
 * Shows a one-off announcement image with a skip option. Each time the view appears, the tap
 * subscriptions are renewed and skip is enabled. The image is sized to fit the display while
 * keeping the service's aspect ratio, then handed to the view as an FFImageLoading task that
 * renders it as SVG. Either tap marks the announcement skipped and navigates back. Tapping the
 * announcement also opens the store URL.
 */
using System;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.UI.Helpers;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Svg.Platform;
using Xamarin.Essentials;

namespace VelraNia.Mobile.UI.TimeTracking.TimeClock
{
    public class AnnouncementViewDriver : ViewDriver<IAnnouncementView>
    {
        private IDisposable _skipButtonTapppedObservable;
        private IDisposable _announcementTappedObservable;

        private readonly IAnnouncementService _announcementService;

        public AnnouncementViewDriver(IAnnouncementView view, IAnnouncementService announcementService)
        {
            _announcementService = announcementService;
            SetView(view);
        }

        protected override void OnViewAppeared(IAnnouncementView view)
        {
            // Dispose the old subscription before subscribing again, so a view that reappears does
            // not get a second handler for each tap.
            _skipButtonTapppedObservable?.Dispose();
            _skipButtonTapppedObservable = view.SkipButtonTapped.Subscribe(SkipButtonTappedCommand);

            _announcementTappedObservable?.Dispose();
            _announcementTappedObservable = view.AnnouncementTapped.Subscribe(AnnouncementTappedCommand);

            view.SetupSkip(true);

            // Width is the display width less 100, and height follows the image ratio in integer
            // math: a 1080-wide display and a 600x300 image give 980 by 980*300/600 = 490.
            var maxWidth = (int)DeviceDisplay.MainDisplayInfo.Width - 100;
            var maxHeight = maxWidth * _announcementService.AnnouncementImageHeight / _announcementService.AnnouncementImageWidth;

            // If that height does not fit on the display, fit to the display height less 600
            // instead and derive the width from the same ratio.
            if (DeviceDisplay.MainDisplayInfo.Height <= maxHeight)
            {
                maxHeight = (int) DeviceDisplay.MainDisplayInfo.Height - 600;
                maxWidth = maxHeight * _announcementService.AnnouncementImageWidth / _announcementService.AnnouncementImageHeight;
            }

            // The SVG resolver renders at the computed size, and CacheType.All keeps the result in
            // both the memory and disk caches.
            var taskParameter = ImageService.Instance.LoadUrl(_announcementService.GetAnnouncementImage()).WithCustomDataResolver(new SvgDataResolver(maxWidth, maxHeight)).WithCache(CacheType.All);

            view.SetupAnnoucementImage(taskParameter);
        }

        protected override void OnViewCompleted()
        {
            _skipButtonTapppedObservable?.Dispose();
            _skipButtonTapppedObservable = null;

            _announcementTappedObservable?.Dispose();
            _announcementTappedObservable = null;
        }

        private void SkipButtonTappedCommand(object obj)
        {
            _announcementService.MarkAnnouncementAsSkipped();
            View.NavigateBack();
        }

        /// <summary>
        /// async void because this is the Rx subscriber callback. The store link opens only after
        /// the skip is recorded and navigation back has been requested.
        /// </summary>
        private async void AnnouncementTappedCommand(object obj)
        {
            _announcementService.MarkAnnouncementAsSkipped();
            View.NavigateBack();

            var url = new Uri(_announcementService.GetStoreUrl());
            await Xamarin.Essentials.Launcher.OpenAsync(url);
        }
    }
}
