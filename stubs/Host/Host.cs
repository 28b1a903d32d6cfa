// Stand-in for the phone: runs the app on the console.
using BaseAppFrameWorkV2;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

public class Host : DispatchProxy
{
    protected override object Invoke(MethodInfo method, object[] args)
    {
        // Actions run at once on the calling thread, whereas Xamarin's platforms queue them for
        // the UI thread.
        if (method.Name == "BeginInvokeOnMainThread") ((Action)args[0])();
        if (method.Name == "GetAssemblies") return AppDomain.CurrentDomain.GetAssemblies();
        if (method.Name == "GetSystemResources") return new ResourceDictionary();
        if (method.Name == "get_RuntimePlatform") return Device.Android;
        var type = method.ReturnType;
        // Any other member gives its type's default, so such services do nothing here.
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }

    public static App Start()
    {
        Device.PlatformServices = Create<IPlatformServices, Host>();
        DependencyService.RegisterSingleton(Create<ISystemResourcesProvider, Host>());
        var app = new App();
        var page = app.MainPage;
        page.IsPlatformEnabled = true;
        MessagingCenter.Subscribe<Page, AlertArguments>(app, Page.AlertSignalName, (p, alert) => { Console.WriteLine($"{alert.Title}: {alert.Message} [{alert.Accept}/{alert.Cancel}]"); alert.SetResult(Console.ReadLine() == alert.Accept); }, page);
        ((IWebViewController)page.FindByName<WebView>("webView")).EvaluateJavaScriptRequested += script => { Console.WriteLine(script); return Task.FromResult("null"); };
        foreach (var name in new[] { "webView", "layoutLoading", "labProgress", "layoutUpdateTitle", "layoutUpdate" })
        {
            var view = page.FindByName<View>(name);
            view.PropertyChanged += (s, e) =>
            {
                var value = view.GetType().GetProperty(e.PropertyName)?.GetValue(view);
                Console.WriteLine($"{name}.{e.PropertyName} = {(value as UrlWebViewSource)?.Url ?? value}");
            };
        }
        return app;
    }

    static void Main()
    {
        Start().SendStart();
        Task.Delay(-1).Wait();
    }
}
