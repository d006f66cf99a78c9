/*
 * An about dialog that can open on its donation or disclaimer block: the constructor retitles the
 * window and, once it has loaded, scrolls that block into view. Its buttons either open an
 * external page through the shell or show instructions for following the author.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Ralsario.RogueCleaner.Views
{
    public partial class AboutWindow : Window
    {
        private const string DouyinUrl = "https://www.douyin.com/user/example-user";
        private const string BlogUrl   = "https://www.blog.example";

        /// <summary>
        /// 指定窗口打开时定位到的区段：关于 / 打赏 / 免责。
        /// </summary>
        public AboutWindow(AboutSection section)
        {
            InitializeComponent();
            // Any other section value, including the plain about view, keeps the title set in XAML
            // and the default top scroll position.
            switch (section)
            {
                case AboutSection.Donate:
                    Title = "打赏支持";
                    // Scrolling waits for Loaded because the target has no layout position to
                    // bring into view until the window is laid out.
                    Loaded += (s, e) => ScrollTo(DonateBox);
                    break;
                case AboutSection.Disclaimer:
                    Title = "免责声明";
                    Loaded += (s, e) => ScrollTo(DiscBox);
                    break;
            }
        }

        /// <summary>
        /// The target must sit inside Scroller for the 60-pixel offset to apply; a negative offset
        /// simply clamps at the top, and any exception is ignored.
        /// </summary>
        private void ScrollTo(FrameworkElement target)
        {
            try
            {
                target.BringIntoView();
                // BringIntoView 只是排队滚动，等布局按新位置更新后再往回留 60 像素
                Dispatcher.BeginInvoke(new System.Action(() => Scroller.ScrollToVerticalOffset(Scroller.VerticalOffset - 60)),
                    System.Windows.Threading.DispatcherPriority.Loaded);
            }
            catch { }
        }

        private static void OpenUrl(string url)
        {
            // UseShellExecute lets the shell hand the URL to the default browser; a launch failure
            // is swallowed, so the dialog stays open without an error.
            try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
            catch { }
        }

        private void BtnDouyin_Click(object s, RoutedEventArgs e)  => OpenUrl(DouyinUrl);
        private void BtnBlog_Click(object s, RoutedEventArgs e)    => OpenUrl(BlogUrl);

        /// <summary>
        /// The page is opened first, so the message box appears after the browser launch is
        /// attempted, even if the launch fails.
        /// </summary>
        private void BtnFollowDouyin_Click(object s, RoutedEventArgs e)
        {
            OpenUrl(DouyinUrl);
            MessageBox.Show(
                "已打开作者抖音主页，也可直接扫描上方【抖音】二维码关注。\n\n抖音搜索：示例电脑工作室",
                "关注抖音", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BtnFollowShipinhao_Click(object s, RoutedEventArgs e)
        {
            MessageBox.Show(
                "请用微信扫描上方【视频号】二维码关注。\n\n也可以直接在微信里搜索：示例电脑工作室",
                "关注视频号", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    }
}
