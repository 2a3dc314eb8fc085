/*
 * Notification skins; Basic is zero and is the default that DisplayNotification uses.
 */
namespace LORREDOR.UI.Interface
{
	public enum NotificationSkin
	{
		Basic,
		Loading,
		Download
	}
}
