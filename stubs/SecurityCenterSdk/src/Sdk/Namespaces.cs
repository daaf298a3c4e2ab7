// Stand-in for the Security Center SDK: namespaces its callers import (using directives) without using
// a type from them. A namespace exists only through a type, so each holds this one marker.
namespace Lantedor.Sdk.Queries { internal static class NamespaceMarker { } }
namespace Lantedor.Sdk.Media.Formatters.GenCrypto { internal static class NamespaceMarker { } }
namespace Lantedor.Sdk.Media.Mobile.PlaybackCache { internal static class NamespaceMarker { } }
namespace Lantedor.Sdk.Media.Mobile.Timeline { internal static class NamespaceMarker { } }
namespace Lantedor.Sdk.Media.VideoRenderer { internal static class NamespaceMarker { } }
namespace Lantedor.Sdk.Workflows.AlarmMonitoring { internal static class NamespaceMarker { } }
namespace Lantedor.Sdk.Workflows.CameraMosaic { internal static class NamespaceMarker { } }
namespace Lantedor.Sdk.Workflows.CameraViewer { internal static class NamespaceMarker { } }
namespace Lantedor.Sdk.Workflows.PTZ { internal static class NamespaceMarker { } }

// Microsoft's Concurrency and Coordination Runtime, which the server's files import while every call goes
// through the product's own wrapper (Lantedor.Mobile.Common.Ccr): only the namespace is needed.
namespace Microsoft.Ccr.Core { internal static class NamespaceMarker { } }

// The maker's streaming library: imported by the video files, no type used from it.
namespace Lantedor.Net.Streaming { internal static class NamespaceMarker { } }
