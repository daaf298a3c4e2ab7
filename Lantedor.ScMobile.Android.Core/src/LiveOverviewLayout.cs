using System;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Util;
using Android.Widget;

using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.ViewModels;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
	public partial class LiveOverviewLayout : LinearLayout, ILiveOverviewLayout
	{
		protected bool m_disposed;
		protected TextView m_errorMessage;
		protected RelativeLayout m_errorMessageLayout;
		protected ProgressBar m_progressImage;
		protected RelativeLayout m_progressMessageLayout;
		protected TextView m_progressMessageTextView;
		protected CameraTileStateVisibilityConverter m_resumeButtonVisibilityConverter;
		protected RelativeLayout m_tileContentLayout;
		protected ImageView m_videoFrameView;
		protected ILiveOverviewViewModelWrapper m_viewModel;

		/// <summary>
		/// Serializes view model swaps, Clear, frame updates and content description updates.
		/// UpdateVideoBitmap takes it and then calls UpdateContentDescription, which takes it
		/// again. C# lock is reentrant, so this does not deadlock.
		/// </summary>
		private readonly object m_lock = new object();

		private CameraTileStateErrorConverter m_cameraErrorMessageConverter;
		private CameraTileStateMessageConverter m_cameraStateMessageConverter;
		private CameraTileStateVisibilityConverter m_errorLayoutVisibilityConverter;
		/// <summary>
		/// The last entity and streaming flag used for the content description, so the description
		/// is rebuilt only when one of them changes.
		/// </summary>
		private Lantedor.ScMobile.Core.Entities.IEntity m_previousContentDescriptionEntity;
		private bool m_previousContentDescriptionStreaming;
		private CameraTileStateVisibilityConverter m_progressLayoutVisibilityConverter;
		private CameraTileStateVisibilityConverter m_progressVisibilityConverter;
		private ImageButton m_resumeButton;

		public ILiveOverviewViewModelWrapper ViewModel
		{
			get
			{
				return m_viewModel;
			}
		}

		public LiveOverviewLayout(Context context) : base(context)
		{
			Initialize(context);
		}

		public LiveOverviewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public LiveOverviewLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		/// <summary>
		/// Used to wrap an existing Java object. Initialize does not run here, so the child view
		/// fields stay null.
		/// </summary>
		protected LiveOverviewLayout(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Clear runs first because it stops the stream and reads m_tileContentLayout, which is
		/// nulled below. The frame view is released before the other child views.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					Clear();

					OnClearImageViewResources(this, EventArgs.Empty);

					if (m_errorMessage != null)
					{
						m_errorMessage.Dispose();
					}
					if (m_errorMessageLayout != null)
					{
						m_errorMessageLayout.Dispose();
					}
					if (m_progressImage != null)
					{
						m_progressImage.Dispose();
					}
					if (m_progressMessageLayout != null)
					{
						m_progressMessageLayout.Dispose();
					}
					if (m_progressMessageTextView != null)
					{
						m_progressMessageTextView.Dispose();
					}
					if (m_tileContentLayout != null)
					{
						m_tileContentLayout.Dispose();
					}
					if (m_resumeButton != null)
					{
						m_resumeButton.Click -= OnResumeButtonClick;
						m_resumeButton.Dispose();
					}
				}
				
				// Nulled on both paths. m_disposed is set last, and VideoFrameHandler checks it to
				// drop frames that arrive after disposal.
				m_viewModel = null;
				m_errorMessage = null;
				m_errorMessageLayout = null;
				m_progressImage = null;
				m_progressMessageLayout = null;
				m_progressMessageTextView = null;
				m_tileContentLayout = null;
				m_resumeButton = null;

				m_disposed = true;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Also subscribed to the view model's ClearedTile, so the view model can release the frame
		/// view itself.
		/// </summary>
		private void OnClearImageViewResources(object sender, EventArgs args)
		{
			if (m_videoFrameView != null)
			{
				m_videoFrameView.SetImageDrawable(null);
				m_videoFrameView.Dispose();
			}
			m_videoFrameView = null;
		}

		private void OnResumeButtonClick(object sender, EventArgs eventArgs)
		{
			var viewModel = ViewModel;
			if (viewModel != null)
			{
				viewModel.ResumeStreamCommand.Execute();
			}
		}

		/// <summary>
		/// Stops the stream before disposing. The view model reference is kept, but the Disposed
		/// check makes a repeated Clear skip it.
		/// </summary>
		public void Clear()
		{
			lock (m_lock)
			{
				if (ViewModel != null && !ViewModel.Disposed)
				{
					ViewModel.Stop();
					ViewModel.Dispose();
				}
				m_tileContentLayout.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// ClearedTile is unhooked and the bindings are cleared before disposal, so the old view
		/// model no longer drives these views.
		/// </summary>
		public void ClearViewModel()
		{
			if (m_viewModel != null)
			{
				m_viewModel.ClearedTile -= OnClearImageViewResources;
				m_viewModel.ClearBindingSet();
				m_viewModel.Dispose();
			}
			m_viewModel = null;
		}

		/// <summary>
		/// Starts the stream right away.
		/// </summary>
		public void SetViewModel(ITileViewModelWrapper viewModel)
		{
			SetViewModel(viewModel, true);
		}

		/// <summary>
		/// Only an ILiveOverviewViewModelWrapper is accepted. Under the lock, the previous view
		/// model is unhooked and disposed, the new one is bound, and it resumes only when
		/// startStream is true.
		/// </summary>
		public void SetViewModel(ITileViewModelWrapper viewModel, bool startStream)
		{
			if (viewModel == null)
			{
				throw new ArgumentNullException("viewModel");
			}

			var viewModelWrapper = viewModel as ILiveOverviewViewModelWrapper;

			if (viewModelWrapper == null)
			{
				throw new ArgumentException("Type mismatch between View and ViewModelWrapper", "viewModel");
			}

			lock (m_lock)
			{
				if (ViewModel != null && !ViewModel.Disposed)
				{
					m_viewModel.ClearedTile -= OnClearImageViewResources;
					ViewModel.Dispose();
				}

				m_viewModel = viewModelWrapper;

				// The new wrapper must already have an Entity, because its Guid is read here.
				Logger.TraceDebug("UpdateBindings for camera: {0}", m_viewModel.Entity.Guid);
				UpdateBindings();

				if (startStream)
				{
					m_viewModel.Resume();
				}
			}
		}

		public void ToggleLiveOverview(bool isOverview)
		{
			if (!isOverview)
			{
				m_tileContentLayout.Visibility = ViewStates.Gone;
				m_videoFrameView.Visibility = ViewStates.Gone;
				return;
			}

			m_videoFrameView.Visibility = ViewStates.Visible;
			m_tileContentLayout.Visibility = ViewStates.Visible;
		}

		private void UpdateBindings()
		{
			if (m_viewModel != null)
			{
				// ClearCommand binding
				m_viewModel.ClearedTile += OnClearImageViewResources;

				// Clears the previous camera's frame and sets the description to the not-streaming
				// form before any new frames arrive.
				UpdateVideoBitmap(null);

				var viewModelBindingSet = m_viewModel.CreateBindingSet<LiveOverviewModelWrapper>();

				m_progressMessageLayout.Visibility = m_progressMessageLayout.Visibility;
				viewModelBindingSet.BindOneWay<RelativeLayout, ViewStates, CameraTileStateType>(
					m_progressMessageLayout,
					obj => obj.Visibility,
					vm => vm.StateType,
					m_progressLayoutVisibilityConverter);

				m_progressImage.Visibility = m_progressImage.Visibility;
				viewModelBindingSet.BindOneWay<ProgressBar, ViewStates, CameraTileStateType>(
					m_progressImage,
					obj => obj.Visibility,
					vm => vm.StateType,
					m_progressVisibilityConverter);

				m_progressMessageTextView.Text = m_progressMessageTextView.Text;
				viewModelBindingSet.BindOneWay<TextView, String, CameraTileStateBase>(
					m_progressMessageTextView,
					obj => obj.Text,
					vm => vm.State,
					m_cameraStateMessageConverter);

				m_errorMessageLayout.Visibility = m_errorMessageLayout.Visibility;
				viewModelBindingSet.BindOneWay<RelativeLayout, ViewStates, CameraTileStateType>(
					m_errorMessageLayout,
					obj => obj.Visibility,
					vm => vm.StateType,
					m_errorLayoutVisibilityConverter);

				m_errorMessage.Text = m_errorMessage.Text;
				viewModelBindingSet.BindOneWay<TextView, String, CameraTileStateBase>(
					m_errorMessage,
					obj => obj.Text,
					vm => vm.State,
					m_cameraErrorMessageConverter);

				m_resumeButton.Visibility = m_resumeButton.Visibility;
				viewModelBindingSet.BindOneWay<ImageButton, ViewStates, CameraTileStateType>(
					m_resumeButton,
					o => o.Visibility,
					vm => vm.StateType,
					m_resumeButtonVisibilityConverter);

				m_resumeButton.Click -= OnResumeButtonClick;
				m_resumeButton.Click += OnResumeButtonClick;

				// Frames arrive through VideoFrameHandler, which is ignored after disposal.
				m_viewModel.RegisterImageHandler(VideoFrameHandler);
			}
		}

		private void UpdateContentDescription(bool streaming)
		{
			lock (m_lock)
			{
				if (m_viewModel != null)
				{
					var entity = ViewModel.Entity;
					
					if (entity != null)
					{
						// The first call always builds a description. After that, it is rebuilt
						// only when the entity or the streaming state changes.
						if (m_previousContentDescriptionEntity == null
							|| m_previousContentDescriptionStreaming != streaming
							|| m_previousContentDescriptionEntity != entity)
						{
							m_videoFrameView.ContentDescription = ContentDescriptionBuilder.From(entity, false, streaming);
						}
					}
					
					// Recorded even when the entity is null, so a later non-null entity always
					// rebuilds the description.
					m_previousContentDescriptionEntity = entity;
					m_previousContentDescriptionStreaming = streaming;
				}
				else
				{
					m_previousContentDescriptionEntity = null;
					m_previousContentDescriptionStreaming = false;
				}
			}
		}

		private void UpdateVideoBitmap(Bitmap bitmap)
		{
			lock (m_lock)
			{
				m_videoFrameView.SetImageBitmap(bitmap);
				// A non-null frame means the tile is streaming, and null means it is not.
				if (bitmap != null)
				{
					UpdateContentDescription(true);
				}
				else
				{
					UpdateContentDescription(false);
				}
			}
		}

		private void VideoFrameHandler(Bitmap bitmap, VideoFrameData videoFrameData)
		{
			if (m_disposed)
			{
				return;
			}

			UpdateVideoBitmap(bitmap);
		}
	}
}
