/*
 * Loads one job and the geocode results for an address into a job details view, then steps through
 * those results for navigation. The driver holds the view only weakly and fills its injected
 * services at construction. LoadForJobId and LoadLocations each set values on the view and then
 * fire a finished or failed callback, reporting any exception instead of rethrowing it.
 * LoadLocations stores the result count, which ChangeLocation and the location label use to bound
 * the index and to show it as one-based.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.Drivers
{
	public class JobDetailsViewDriver
	{
		/// <summary>
		/// Number of geocode results from the last LoadLocations call; it stays zero until then and
		/// is the upper bound for the next-button check.
		/// </summary>
		private int _locationCount;

		/// <summary>
		/// Resolves the weak reference on each read, so it turns null once the view has been
		/// collected and every caller must allow for that.
		/// </summary>
		public IJobDetailsView View => WeakView != null && WeakView.TryGetTarget(out var view) ? view : null;
		private readonly WeakReference<IJobDetailsView> WeakView;

		[Inject] private IGeocoder _geocoder { get; set; }
		[Inject] private IJobService _jobService { get; set; }
		[Inject] private IReportingService _reportingService { get; set; }
		[Inject] private INavigationService _navigationService { get; set; }
		[Inject] private IDomainMapper<Attachment, AttachmentModel> _attachmentModelDomainMapper { get; set; }

		public JobDetailsViewDriver(IJobDetailsView view)
		{
			WeakView = new WeakReference<IJobDetailsView>(view);

			ServiceInjector.InjectProperties(this);
		}

		public async Task LoadForJobId(int jobId)
		{
			try
			{
				var job = await Task.Run(async () => await _jobService.RequestJobFromServer(jobId));
				if (View != null)
				{
					View.HasJobAddress = job.JobAddress != null;

					if (View.HasJobAddress)
					{
						View.Street = job.JobAddress.Street;
						View.CityStateZip = job.JobAddress.CityStateZip;
					}

					if (job.Attachments != null)
					{
						View.Attachments = job.Attachments.Select(a => _attachmentModelDomainMapper.MapToModel(a));
					}

					View.JobDescription = job.Description;
					View.JobName = job.NameTrim;
					View.JobNumber = job.JobNumberTrim;
				}

				// Runs after the field updates so the view already has them set, and is skipped
				// without error if the view is gone.
				View?.OnJobFinishedLoading(job);
			}
			catch (Exception ex)
			{
				_reportingService.HandledException(ex);
				View?.OnJobFailedToLoad();
			}
		}

		public async Task LoadLocations(string address)
		{
			try
			{
				var geocodeResults = await _geocoder.GetLatLonFromAddress(address);
				
				_locationCount = geocodeResults.Count();
				if (View != null)
				{
					View.HasMultipleResults = _locationCount > 1;
					View.ShouldShowPreviousLocationButton = false;
					View.CurrentLocation = GetFormattedLocationIndexCount();
				}
				View?.OnLocationsLoaded(geocodeResults);
			}
			catch (Exception ex)
			{
				_reportingService.HandledException(ex);
				View?.OnLocationsFailedToLoad();
			}
		}

		public void ChangeLocation(int change)
		{
			// Reads the weak reference once so all four updates reach the same view.
			var view = View;
			if (view == null)
			{
				return;
			}

			view.CurrentLocationIndex += change;
			view.CurrentLocation = GetFormattedLocationIndexCount();
			// With three results and index 1, a change of +1 gives index 2, which hides next (2 <
			// 2 is false) and shows previous.
			view.ShouldShowNexLocationButton = view.CurrentLocationIndex < _locationCount - 1;
			view.ShouldShowPreviousLocationButton = view.CurrentLocationIndex > 0;
		}

		public void NavigationRequested(GeocodeResult location)
		{
			if (location == null)
			{
				return;
			}

			_navigationService.OpenNavigation(new NavigationParameters()
			{
				City = location.City,
				Country = location.Country,
				PostalCode = location.Postal,
				State = location.State,
				Street = location.Street
			});
		}

		private string GetFormattedLocationIndexCount() => string.Format(LocalizedStrings.IntOfIntLocations, View?.CurrentLocationIndex + 1, _locationCount);
	}
}
