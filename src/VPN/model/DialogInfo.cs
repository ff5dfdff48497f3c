/*
 * Describes a dialog box: title, text, the two button labels and whether each button shows, both
 * shown by default.
 */
namespace VPN.model
{
    public class DialogInfo
    {
        public string title { get; set; }
        public string content { get; set; }
        public string cancel_button_text { get; set; }
        public string confirm_button_text { get; set; }
        public bool is_cancel_button { get; set; } = true;
        public bool is_confirm_button { get; set; } = true;
    }
}
