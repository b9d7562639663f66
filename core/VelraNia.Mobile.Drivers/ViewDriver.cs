/*
 * Base for drivers that react to a view's lifecycle streams. SetView stores the view and
 * subscribes to its ready and visibility observables, forwarding each event to overridable hooks,
 * with the sync hook running before the async one. When the ready stream completes,
 * OnViewCompleted runs and the driver then disposes itself, clearing View.
 */
namespace VelraNia.Mobile.Drivers
{
	using System;
	using System.Threading.Tasks;
	using Views;

	public abstract class ViewDriver<TView> : IDisposable where TView : class, IView
	{
		public TView View { get; private set; }

		public bool IsVisible { get; private set; }

		protected void SetView(TView view)
		{
			View = view;

			// Completion ends the driver's life, and OnViewCompleted runs before Dispose so it can
			// still read View.
			view.ViewReady.Subscribe(async v =>
			{
				OnViewReady((TView)v);
				await OnViewReadyAsync((TView)v);
			}, () =>
			{
				OnViewCompleted();
				Dispose();
			});

			view.IsVisible.Subscribe(async isVis =>
			{
				// The flag is updated before the hooks run, so they observe the new visibility.
				IsVisible = isVis;

				if (isVis)
				{
					OnViewAppeared(View);
					await OnViewAppearedAsync(View);
				}
				else
				{
					OnViewDisappeared(View);
				}
			});
		}

		protected virtual void OnViewReady(TView view)
		{
		}

		protected virtual Task OnViewReadyAsync(TView view)
		{
			return Task.CompletedTask;
		}

		protected virtual void OnViewCompleted()
		{
		}

		protected virtual void OnViewAppeared(TView view)
		{
		}

		protected virtual Task OnViewAppearedAsync(TView view)
		{
			return Task.CompletedTask;
		}

		protected virtual void OnViewDisappeared(TView view)
		{
		}

		public virtual void Dispose()
		{
			View = null;
		}
	}
}
