/*
 * Tests run the app on the console host, each in its own temp folder serving as both update server
 * and local data folder, then call one page method and check views, files or console output.
 */
using BaseAppFrameWorkV2;
using DataFind.Lib.DataFindServer.Users;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

public class AppTests
{
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets a fresh temp folder.
    /// </summary>
    string folder = Directory.CreateTempSubdirectory().FullName;

    MainPage Start()
    {
        // On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so the local copy lands in
        // folder/dotnet.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        Environment.SetEnvironmentVariable("HOT_UPDATE_SERVER", folder);
        File.WriteAllText(folder + "/update.json", "{}");
        return (MainPage)Host.Start().MainPage;
    }

    [Fact]
    public async Task UpdateIsDownloadedAndShown()
    {
        var page = Start();
        var webView = page.FindByName<WebView>("webView");
        await page.InitMainPage();
        for (int i = 0; i < 50 && webView.Source == null; i++)
            await Task.Delay(100);
        Assert.Equal($"file://{folder}/dotnet/index.html", ((UrlWebViewSource)webView.Source).Url);
        Assert.True(File.Exists(folder + "/dotnet/update.json"));
    }

    [Fact]
    public async Task MissingServerShowsWhy()
    {
        var page = Start();
        // Deleting after startup makes the server read fail; the exception message names this
        // path, which the label must show.
        File.Delete(folder + "/update.json");
        await page.InitMainPage();
        Assert.Contains("update.json", page.FindByName<Label>("labProgress").Text);
    }

    [Fact]
    public async Task PayPromptAsksUntilPaid()
    {
        var page = Start();
        // Host answers each alert from one console line: "OK" accepts, "no" does not.
        Console.SetIn(new StringReader("OK\nno\n"));
        Assert.Equal("OK", await page.ToPayAsync());
        Assert.Equal("Cancel", await page.ToPayAsync());
        FloatingWindowService.Paid = true;
        Assert.Null(await page.ToPayAsync());
    }

    [Fact]
    public async Task ChatEventReachesScript()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        await Start().WriteJavasStriptAsync(new JObject { ["text"] = "it's" });
        Assert.Contains("window.chatgpt_plug.event.OnChatHandleEvent({\"text\":\"it‘s\"})", output.ToString());
    }

    [Fact]
    public async Task MalformedUrlThrows() =>
        await Assert.ThrowsAsync<UriFormatException>(() => Start().ShowUrlWeb("not a url"));
}
