using System;
using System.Threading.Tasks;
using belreren.Helpers;
using belreren.Language;
using belreren.M3U.Xtream.Helpers;

namespace belreren.Views
{
    public static class LoadWindow
    {
        /// <summary>When the update service names a newer version than this build, says so and opens its link.</summary>
        public static async Task CheckUpdate(string mac)
        {
            var update = await Task.Run(() => XtreamApi.GetUpdate(mac));
            if (update != null && Version.TryParse(update.version, out var newest) && newest > typeof(LoadWindow).Assembly.GetName().Version)
            {
                DialogUtil.Instance.ShowMessage("UPDATE", LanguageManager.GetLanguageValue("TextUpdateAvailable") + " " + update.version);
                BroswerExecuter.OpenLink(update.link);
            }
        }
    }
}
