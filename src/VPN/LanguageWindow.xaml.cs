/*
 * Lets the user pick a UI language from a list that slides in and out. Selecting an entry saves it
 * through LanguageHelper, reloads the app's string resources via App.LoadLanguage, raises
 * LanguageSelected and starts the slide-out. Clicking outside the list or the close control also
 * starts the slide-out. The window is closed in the completion handler rather than when the
 * slide-out starts, so the animation can play first.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VPN.common;
using VPN.model;

namespace VPN
{
    /// <summary>
    /// LanguageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LanguageWindow : Window
    {
        public event MainWindow.LanguageSelectedCallback LanguageSelected;
        public ObservableCollection<LanguageBean> Languages { get; set; }
        public LanguageBean SelectedLanguage { get; set; }
        public LanguageWindow()
        {
            InitializeComponent();
            // 初始化语言列表
            Languages = new ObservableCollection<LanguageBean>();
            foreach (var lang in LanguageHelper.Instance().GetLanguageList().Values) 
            {
                Languages.Add(lang);
            }
            // The window is its own binding source, so the XAML reads the Languages collection
            // from it.
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var storyboard = (Storyboard)FindResource("SlideInAnimation");
            storyboard.Begin(this);
        }
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            StartSlideOutAnimation();
        }
        // 捕获整个页面的单击事件
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Clicks on the list itself are ignored here, so choosing an item does not dismiss the
            // window before SelectionChanged handles it.
            if (!LanguageList.IsMouseOver)
            {
                StartSlideOutAnimation();
            }
        }


        // 启动动画关闭窗口
        private void StartSlideOutAnimation()
        {
            var storyboard = (Storyboard)FindResource("SlideOutAnimation");
            storyboard.Begin(this);
        }

        // 当退出动画完成时，关闭窗口
        private void SlideOutAnimation_Completed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void LanguageList_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // 检查是否有选中的语言项
            if (LanguageList.SelectedItem == null)
                return;

            // 获取选中的语言对象
            var selectedLanguage = LanguageList.SelectedItem as LanguageBean;
            if (selectedLanguage != null)
            {
                SelectedLanguage = selectedLanguage;
                LanguageHelper.Instance().SetSelectedLanguage(selectedLanguage.code);
                // 加载所选语言资源
                ((App)Application.Current).LoadLanguage(selectedLanguage.code);

                // Resources are swapped before LanguageSelected is raised, so subscribers that
                // refresh their text already see the new strings.
                LanguageSelected?.Invoke();
                StartSlideOutAnimation();
            }
        }
    }
}
