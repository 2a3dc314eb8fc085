/*
 * Popup skins with fixed, gapped values 0, 2, 4 to 6, 9, 10 and 12 to 15; Default is 0,
 * IPopupController's default, and a cast of 3 has no name.
 */
namespace LORREDOR.UI.Interface
{
    public enum PopupSkin
    {
        Default = 0,
        PNGExport = 2,
        Settings = 4,
        ProgressBar = 5,
        ImportItems = 6,
        Save = 9,
        Help = 10,
        MissingItemsOnImport = 12,
        Warnings = 13,
        LoadSceneBackup = 14,
        MissingItemsOnLoad = 15
    }
}
