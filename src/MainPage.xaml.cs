/*
 * Code-behind for a page that starts two background jobs, a LoadDotNet run and a HotUpdate run,
 * and then shows either a web view or loading and update panels depending on their progress.
 * InitMainPage connects the HotUpdate callbacks to this page and waits up to about ten seconds for
 * each job's IsRunObservable flag. It then loads index.html from the LoadDotNet folder into the
 * web view. If GConfig carries a download URL, it prompts the user and exits. All UI changes are
 * marshalled to the main thread because the jobs run on the thread pool.
 */
using Core.LibV2;
using DataFind.Lib.DataFindServer;
using DataFind.Lib.DataFindServer.Users;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace BaseAppFrameWorkV2
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Its Setting.FileFolder holds the index.html that the web view shows, and its
        /// IsRunObservable flag is polled by InitMainPage.
        /// </summary>
        readonly LoadDotNet loadDotNet = new LoadDotNet();
        readonly HotUpdate HotUpdate = new HotUpdate();

        public MainPage()
        {
            InitializeComponent();
            // The loader is started without being awaited, so it may still be running while
            // InitMainPage polls its flag.
            Task.Run(loadDotNet.Run);
        }

        void init_hot_update() => Task.Run(HotUpdate.Run);

        void LoadFireWall() => webView.Source = new Uri(Path.Combine(loadDotNet.Setting.FileFolder, "index.html"));

        void LoadSetting() => layoutLoading.IsVisible = true;

        Task OnUpdateStart() => DisplayAlert("Tips", $"请安装新版本: {GConfig.AppBaseSetting.AppDownUrl}", "OK");

        /// <summary>
        /// Hides the update panel and shows the loading panel with the message, so a failure
        /// replaces any update progress on screen.
        /// </summary>
        Task OnFail(string message) => Device.InvokeOnMainThreadAsync(() => { layoutUpdate.IsVisible = false; layoutLoading.IsVisible = true; labProgress.Text = message; });

        Task OnInitFail() => OnFail("加载失败");

        /// <summary>
        /// Hides the title, update and loading panels in one chained assignment, then shows the
        /// page from the loader folder.
        /// </summary>
        Task OnComplete() => Device.InvokeOnMainThreadAsync(() => { layoutUpdateTitle.IsVisible = layoutUpdate.IsVisible = layoutLoading.IsVisible = false; LoadFireWall(); });

        public async Task InitMainPage()
        {
            try
            {
                await Task.Delay(1);
                init_hot_update();
                HotUpdate.Setting.OnUpdate = OnUpdate;
                HotUpdate.Setting.OnFail = OnFail;
                HotUpdate.Setting.OnComplete = OnComplete;
                // With a 500 ms delay, count is 10000 / 500 = 20, so each of the two polling loops
                // waits at most about ten seconds.
                int delay = 500;
                int count = 10000 / delay;
                // 加载弹窗
                for (int i = 0; i < count; i++)
                {
                    if (this.loadDotNet.IsRunObservable)
                    {
                        break;
                    }
                    await Task.Delay(delay);
                }
                // After a timeout, the page does not fail; it shows the loading panel with a
                // progress text and carries on.
                if (!this.loadDotNet.IsRunObservable)
                {
                    var progress = $"持续加载数据中...{GConfig.ProgressString}";
                    await Device.InvokeOnMainThreadAsync(async () => { layoutLoading.IsVisible = true; labProgress.Text = progress; });
                }
                // 读取防火墙
                if (Directory.Exists(this.loadDotNet.Setting.FileFolder))
                    await Device.InvokeOnMainThreadAsync(LoadFireWall);
                else
                    await Device.InvokeOnMainThreadAsync(LoadSetting);

                // 加载等待
                for (int i = 0; i < count; i++)
                {
                    if (this.HotUpdate.Status.IsRunObservable)
                        break;
                    await Task.Delay(delay);
                }
                if (!this.HotUpdate.Status.IsRunObservable)
                {
                    var progress = $"持续加载数据中...{GConfig.ProgressString}";
                    await Device.InvokeOnMainThreadAsync(async () => { labProgress.Text = progress; });
                }

                // A non-empty download URL means a new install is needed. The alert is awaited, so
                // the process exits only after the user dismisses it.
                if (!DataHelper.IsNullOrEmpty(GConfig.AppBaseSetting.AppDownUrl))
                {
                    await Device.InvokeOnMainThreadAsync(OnUpdateStart);
                    // 关闭
                    Environment.Exit(0);
                }
                // Setting AllowableObservable is skipped when HigherVersion is set; OnUpdate
                // returns false in that same case.
                if (!GConfig.AppBaseSetting.HigherVersion)
                    this.HotUpdate.Setting.AllowableObservable = true;
            }
            catch (Exception)
            {
                // Any exception from the steps above ends up as the "加载失败" message through OnFail.
                await Device.InvokeOnMainThreadAsync(OnInitFail);
            }
        }

        public async Task<bool> OnUpdate()
        {
            // A false return tells HotUpdate that no update panels were shown.
            if (GConfig.AppBaseSetting.HigherVersion) return false;

            await Device.InvokeOnMainThreadAsync(async () => { layoutUpdateTitle.IsVisible = true; });
            await Device.InvokeOnMainThreadAsync(async () => { layoutUpdate.IsVisible = true; });
            return true;

        }

        public async Task<string?> ToPayAsync()
        {
            // An empty or null message means there is nothing to confirm, so the caller gets null
            // instead of a button name.
            var message = FloatingWindowService.ToPay(true);
            if (string.IsNullOrEmpty(message))
                return null;
            if (await DisplayAlert("Tips", message, "OK", "Cancel"))
                return "OK";
            return "Cancel";
        }

        public async Task ShowUrlWeb(string url)
        {
            // The Uri is built outside the try, so a malformed url throws to the caller instead of
            // reaching the Browser fallback.
            var uri = new Uri(url);
            try
            {
                await Xamarin.Essentials.Launcher.OpenAsync(uri);
            }
            catch (Exception)
            {
                await Xamarin.Essentials.Browser.OpenAsync(url);
            }
        }

        public async Task WriteJavasStriptAsync(JObject? obj)
        {
            // 写入Js对象
            if (obj != null)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Every ASCII apostrophe in the serialized JSON becomes ‘ before the object is
                    // passed inline to the page's OnChatHandleEvent handler.
                    var content = $"window.chatgpt_plug.event.OnChatHandleEvent({JsonConvert.SerializeObject(obj).Replace(@"'", "‘")})";
                    await this.webView.EvaluateJavaScriptAsync(content);
                });
            }
        }
    }


}
