/*
 * Live-overview form of the camera tile wrapper: it always reports itself as live. It gets its
 * camera tile view model from the object relay, resolved through the dependency container and
 * looked up by camera id.
 */
using System;

using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;

namespace Lantedor.Sollarel.Android.Core
{
	internal class LiveOverviewModelWrapper : CameraTileViewModelWrapper, ILiveOverviewViewModelWrapper
	{
		public IViewCommand ClearTileCommand { get; private set; }

		public bool IsLive
		{
			get
			{
				return true;
			}
		}

		public IViewCommand SaveSnapshotCommand { get { throw new NotImplementedException(); } }

		public LiveOverviewModelWrapper(INavigationProvider navigationProvider,
			CameraSelectionProperties cameraSelectionProperty,
			IMessageBus requestBus)
			: base(navigationProvider, cameraSelectionProperty, requestBus)
		{
			ClearTileCommand = new ViewCommand(OnClearTileCommand);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void OnClearTileCommand()
		{
		}

		/// <summary>
		/// Resolves IObjectRelay from the container on each call and asks ObjectRelayHelper for
		/// that camera's live overview tile view model.
		/// </summary>
		protected override Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.CameraTileViewModel RetrieveCameraTileViewModel(Guid cameraId)
		{
			return ObjectRelayHelper.RetrieveLiveTileOverviewViewModel(DependencyResolver.Container.Resolve<IObjectRelay>(), cameraId);
		}

		/// <summary>
		/// An explicit interface member, so callers that hold an ITileViewModelWrapper, such as
		/// LiveOverviewLayout.ClearViewModel, reach the base ClearBindingSet.
		/// </summary>
		void ITileViewModelWrapper.ClearBindingSet()
		{
			base.ClearBindingSet();
		}
	}
}
