/*
 * Shows a message window whose title, button captions and button visibility come from a
 * DialogInfo. Its body text shows spans wrapped in @@...@@ in red and the rest in black. Only the
 * confirm button raises ButtonClicked before closing, while cancel just closes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using VPN.model;

namespace VPN
{
    /// <summary>
    /// CustomDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CustomDialog : Window
    {
        public event EventHandler ButtonClicked;
        public CustomDialog()
        {
            InitializeComponent();
            SetUpUI();
        }
        public void SetUpUI()
        {

        }
        public CustomDialog(DialogInfo info)
        {
            InitializeComponent();
            tb_title.Text = info.title;
            this.btn_cancel_button.Content = info.cancel_button_text;
            this.btn_confirm_button.Content = info.confirm_button_text;
            if (!info.is_cancel_button)
            {
                this.btn_cancel_button.Visibility = Visibility.Collapsed;
            }
            if (!info.is_confirm_button)
            {
                this.btn_confirm_button.Visibility = Visibility.Collapsed;
            }
            HandleContent(info.content);
            
        }
        private void HandleContent(string content)
        {
            var textContent = this.tb_content;
            textContent.Inlines.Clear(); // 清空 TextBlock

            // 定义一个正则表达式来匹配 @@ 中的文本
            string pattern = @"@@(.*?)@@"; // 这个表达式可以匹配 @@...@@ 中的内容
            // The non-greedy pattern pairs each @@ with the next one. "Pay @@now@@ or @@later@@"
            // yields the Runs "Pay " black, "now" red, " or " black and "later" red. A lone @@
            // with no partner stays as black literal text. content must not be null, because
            // Regex.Matches throws on null.
            var matches = Regex.Matches(content, pattern);
            int currentIndex = 0;

            // 遍历匹配到的文本
            foreach (Match match in matches)
            {
                // 添加匹配之前的文本
                string beforeText = content.Substring(currentIndex, match.Index - currentIndex);
                textContent.Inlines.Add(new System.Windows.Documents.Run(beforeText) { Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black) });

                // 添加匹配到的文本，变成红色
                string redText = match.Groups[1].Value; // 取出 @@ 中的文本
                // currentIndex then moves past the closing @@, so the next black slice starts
                // after the marker and the markers are never displayed.
                textContent.Inlines.Add(new System.Windows.Documents.Run(redText) { Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red) });

                // 更新当前的索引
                currentIndex = match.Index + match.Length;
            }

            // 添加剩余的文本
            if (currentIndex < content.Length)
            {
                textContent.Inlines.Add(new System.Windows.Documents.Run(content.Substring(currentIndex)) { Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black) });
            }
        }

        private void Confirm_Button_Click(object sender, RoutedEventArgs e)
        {
            // 触发本地事件
            ButtonClicked?.Invoke(this, EventArgs.Empty);
            // Close comes after ButtonClicked, so handlers run while the dialog is still open.
            // Cancel closes without raising the event.
            this.Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
