// Stand-in for the maker's library DataFind.Lib (not to be had).
namespace DataFind.Lib.DataFindServer
{
    public static class GConfig
    {
        public static string ProgressString;
        public static AppBaseSetting AppBaseSetting = new AppBaseSetting();
    }

    public class AppBaseSetting
    {
        public string? AppDownUrl;
        public bool HigherVersion;
    }
}

namespace DataFind.Lib.DataFindServer.Users
{
    // Billing stand-in: it answers unpaid; only a test sets Paid.
    public static class FloatingWindowService
    {
        public static bool Paid;

        public static string ToPay(bool show) => Paid ? "" : "Please pay to continue.";
    }
}
