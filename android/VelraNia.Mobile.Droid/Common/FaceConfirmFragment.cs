/*
 * Previews a captured photo and, on confirmation, saves it as a JPEG and returns its details to
 * the host activity. CreateInstance packs the bitmap and a detector flag into the arguments,
 * OnCreate unpacks them, and OnViewCreated shows the image and wires the two buttons. Confirm runs
 * HandleConfirm on a worker thread, which writes the file, puts a serialized FaceCapture under
 * FaceModel in the result intent and finishes the activity. A failure returns a Canceled result
 * with a Failed status instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Droid.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI;
using Java.IO;
using Newtonsoft.Json;
using Result = Android.App.Result;

namespace VelraNia.Mobile.Droid.Common
{
	public class FaceConfirmFragment : Fragment, View.IOnClickListener
	{
		public const string FaceModel = "face_model";
		private const string BitmapKey = "bitmap";
		private const string IsDetectorOperationalKey = "isDetectorOperational";
		private readonly IReportingService _reportingService;

		private Android.Graphics.Bitmap _bitmap;
		private bool _isDetectorOperational;
		private bool _processed;
		/// <summary>
		/// This mutex guards _processed, so repeated taps on Confirm yield one file and one result.
		/// </summary>
		private readonly Mutex _processingImageMutex = new Mutex();

		public static FaceConfirmFragment CreateInstance(Android.Graphics.Bitmap bitmap, bool isOperational,
			IReportingService reportingService)
		{
			var args = new Bundle();
			args.PutParcelable(BitmapKey, bitmap);
			args.PutBoolean(IsDetectorOperationalKey, isOperational);

			var fragment = new FaceConfirmFragment(reportingService)
			{
				Arguments = args
			};

			return fragment;
		}

		/// <summary>
		/// The framework uses this constructor when it recreates the fragment. That path leaves the
		/// reporting service null, which is why the catch uses a null-conditional call.
		/// </summary>
		public FaceConfirmFragment()
		{
		}

		public FaceConfirmFragment(IReportingService reportingService)
		{
			_reportingService = reportingService;
		}

		public void OnClick(View v)
		{
			switch (v.Id)
			{
				case Resource.Id.masterclock_PhotoPreview_Buttons_RetakeButton:
					// Retake simply performs a back press on the host activity.
					Activity.OnBackPressed();
					break;
				case Resource.Id.masterclock_PhotoPreview_Buttons_ConfirmButton:
					// Runs on a worker thread so compressing and writing the image does not block
					// the UI.
					Task.Run(() => HandleConfirm());
					break;
			}
		}

		private void HandleConfirm()
		{
			try
			{
				_processingImageMutex.WaitOne();

				if (_processed) return;

				// Below Android 10 the folder sits in the shared Pictures directory; from 10 on it
				// is the app-specific Pictures directory. Both use a VelraNia subfolder.
				var pictureFolder =
					Build.VERSION.SdkInt < BuildVersionCodes.Q
						? new File(
							Android.OS.Environment.GetExternalStoragePublicDirectory(
								Android.OS.Environment.DirectoryPictures),
							"VelraNia")
						: new File(Context.GetExternalFilesDir(
								Android.OS.Environment.DirectoryPictures),
							"VelraNia");
				if (!pictureFolder.Exists()) pictureFolder.Mkdirs();

				var now = DateTime.UtcNow;
				// Named from the UTC time to the second in the invariant culture: CSFCIMG_, then
				// 14 digits, then .jpeg.
				var fileName = $"CSFCIMG_{now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)}.jpeg";
				var fullFilePath = System.IO.Path.Combine(pictureFolder.AbsolutePath, fileName);

				var stream = new System.IO.FileStream(fullFilePath, System.IO.FileMode.Create);
				// Quality 100 is the highest JPEG quality.
				_bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
				stream.Close();

				// A non-operational detector still saves the photo, but marks it
				// FailedToVerifyFace.
				var capture = new FaceCapture
				{
					FileName = fileName,
					LocalPath = fullFilePath,
					DateCaptured = now,
					FaceCaptureStatus = _isDetectorOperational ? CSFaceCaptureStatus.Normal : CSFaceCaptureStatus.FailedToVerifyFace
				};

				_processed = true;

				var result = new Intent();
				result.PutExtra(FaceModel, JsonConvert.SerializeObject(capture));
				Activity.SetResult(Result.Ok, result);
				Activity.Finish();
			}
			catch (Exception ex)
			{
				_reportingService?.HandledException(ex);

				// On failure only the status is set, so the receiver gets no file name, path or
				// capture time.
				var capture = new FaceCapture
				{
					FaceCaptureStatus = CSFaceCaptureStatus.Failed
				};

				_processed = true;

				var result = new Intent();
				result.PutExtra(FaceModel, JsonConvert.SerializeObject(capture));
				Activity.SetResult(Result.Canceled, result);
				Activity.Finish();
			}
			finally
			{
				_processingImageMutex.ReleaseMutex();
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			_bitmap = Arguments.GetParcelable(BitmapKey) as Android.Graphics.Bitmap;
			_isDetectorOperational = Arguments.GetBoolean(IsDetectorOperationalKey);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_photopreview, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			var imageView = view.FindViewById<ImageView>(Resource.Id.imageview);

			imageView.SetImageBitmap(_bitmap);

			var confirmButton = view.FindViewById<Button>(Resource.Id.masterclock_PhotoPreview_Buttons_ConfirmButton);
			confirmButton.SetOnClickListener(this);
			var retakeButton = view.FindViewById<Button>(Resource.Id.masterclock_PhotoPreview_Buttons_RetakeButton);
			retakeButton.SetOnClickListener(this);

			confirmButton.Text = LocalizedStrings.LooksGood;
			retakeButton.Text = LocalizedStrings.TryAgain;
		}

		public override void OnDestroy()
		{
			// Recycle frees the native pixel memory before the managed wrapper is disposed.
			_bitmap.Recycle();
			_bitmap.Dispose();
			_bitmap = null;
			GC.Collect();
			base.OnDestroy();
		}
	}
}
