// Stand-in for Unity IAP's namespace as RoomCreator imports it (no type used there); the billing stand-in comes with the shop.
namespace UnityEngine.Purchasing { internal static class NamespaceMarker { } }
