// Stand-in for the maker's library Core.LibV2 (not to be had).
using DataFind.Lib.DataFindServer;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Core.LibV2
{
    public static class DataHelper
    {
        public static bool IsNullOrEmpty(string? value) => string.IsNullOrEmpty(value);
    }

    public class RunSetting
    {
        public string FileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "dotnet");
        public Func<Task<bool>> OnUpdate;
        public Func<string, Task> OnFail;
        public Func<Task> OnComplete;
        public bool AllowableObservable;
    }

    public class RunStatus
    {
        public bool IsRunObservable;
    }

    public class LoadDotNet : RunStatus
    {
        public RunSetting Setting = new RunSetting();

        public void Run() => IsRunObservable = true;
    }

    // The update server is the folder that HOT_UPDATE_SERVER names.
    public class HotUpdate
    {
        public RunSetting Setting = new RunSetting();
        public RunStatus Status = new RunStatus();

        public async Task Run()
        {
            try
            {
                var server = Environment.GetEnvironmentVariable("HOT_UPDATE_SERVER");
                var json = File.ReadAllText(Path.Combine(server, "update.json"));
                GConfig.AppBaseSetting = JsonConvert.DeserializeObject<AppBaseSetting>(json);
                Status.IsRunObservable = true;
                var local = Path.Combine(Setting.FileFolder, "update.json");
                if (File.Exists(local) && File.ReadAllText(local) == json || !await Setting.OnUpdate())
                    return;
                while (!Setting.AllowableObservable)
                    await Task.Delay(100);
                Directory.CreateDirectory(Setting.FileFolder);
                foreach (var file in Directory.GetFiles(server))
                    File.Copy(file, Path.Combine(Setting.FileFolder, GConfig.ProgressString = Path.GetFileName(file)), true);
                await Setting.OnComplete();
            }
            catch (Exception e)
            {
                Status.IsRunObservable = true;
                await Setting.OnFail(e.Message);
            }
        }
    }
}
