/*
 * Selects the native dialog mode: a web view (0) or fast app switch sharing (1).
 */
namespace NativeDialogModes
{
    public enum eModes
    {
        WEBVIEW_DIALOG_MODE = 0,
        FAST_APP_SWITCH_SHARE_DIALOG = 1
    }
}
