/*
 * Thin wrappers that show the app's CustomDialog modally over an owner window, with the title
 * defaulting to the translation of resource key 052 and the confirm button using key 021.
 * ShowError, ShowInfo and ShowWarning build the same dialog and differ only in name; ShowConfirm
 * adds a cancel button label and reports the result.
 */
using System.Windows;
using VPN.model;

namespace VPN.common
{
    public static class MessageBoxHelper
    {
        public static void ShowError(Window owner, string message, string? title = null)
        {
            // A null title falls back to the translated default; an empty string is kept as given.
            if (title == null)
                title = LanguageHelper.Instance().GetTranslation("052");
            var ci = new DialogInfo
            {
                title = title,
                content = message,
                is_cancel_button = false,
                confirm_button_text = LanguageHelper.Instance().GetTranslation("021")
            };
            var customDialog = new CustomDialog(ci)
            {
                Owner = owner
            };
            // ShowDialog blocks until the dialog closes, so the call returns only after the user
            // has dismissed it.
            customDialog.ShowDialog();
        }

        public static void ShowInfo(Window owner, string message, string? title = null)
        {
            if (title == null)
                title = LanguageHelper.Instance().GetTranslation("052");
            var ci = new DialogInfo
            {
                title = title,
                content = message,
                is_cancel_button = false,
                confirm_button_text = LanguageHelper.Instance().GetTranslation("021")
            };
            var customDialog = new CustomDialog(ci)
            {
                Owner = owner
            };
            customDialog.ShowDialog();
        }

        public static void ShowWarning(Window owner, string message, string? title = null)
        {
            if (title == null)
                title = LanguageHelper.Instance().GetTranslation("052");
            var ci = new DialogInfo
            {
                title = title,
                content = message,
                is_cancel_button = false,
                confirm_button_text = LanguageHelper.Instance().GetTranslation("021")
            };
            var customDialog = new CustomDialog(ci)
            {
                Owner = owner
            };
            customDialog.ShowDialog();
        }

        public static bool ShowConfirm(Window owner, string message, string? title = null)
        {
            //确认点击状态
            bool isConfirmed = false;
            if (title == null)
                title = LanguageHelper.Instance().GetTranslation("052");
            var ci = new DialogInfo
            {
                title = title,
                content = message,
                cancel_button_text = LanguageHelper.Instance().GetTranslation("022"),
                confirm_button_text = LanguageHelper.Instance().GetTranslation("021")
            };
            var customDialog = new CustomDialog(ci)
            {
                Owner = owner
            };
            // Which button raises ButtonClicked is decided inside CustomDialog; any raising while
            // the dialog is open sets the result to true, and closing it without one leaves false.
            customDialog.ButtonClicked += (sender, e) =>
            {
                isConfirmed = true;
            };

            customDialog.ShowDialog();
            return isConfirmed; // 返回确认状态
        }
    }
}
