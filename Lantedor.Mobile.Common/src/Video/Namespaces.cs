// Namespaces the video files of Lantedor.Mobile.Interop.Video import without using a type from them. A namespace exists only
// through a type, so each holds this one marker.
namespace Lantedor.Mobile.Common.Data { internal static class NamespaceMarker { } }
namespace Lantedor.Mobile.Common.Http { internal static class NamespaceMarker { } }
namespace Lantedor.Mobile.Interop.Export { internal static class NamespaceMarker { } }
namespace Lantedor.Mobile.Interop.Interfaces { internal static class NamespaceMarker { } }
