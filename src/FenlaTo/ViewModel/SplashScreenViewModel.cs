/*
 * Runs the startup login check as soon as the view model is constructed. It makes sure a device ID
 * exists, selects an API host by index, calls the API and routes the app according to the returned
 * user status. When GetAsync invokes its third callback, the same check is retried with the next
 * host index. The chain stops with an alert once SetBaseHost rejects an index. Settings from the
 * response are saved as social links before the status is examined.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using FenlaTo.Class;
using FenlaTo.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace FenlaTo.ViewModel
{
    class SplashScreenViewModel : MVVM.ViewModelBase
    {

        private readonly MainViewModel main;

        public SplashScreenViewModel(MainViewModel _main)
        {

            main = _main;
            // The returned task is discarded, so the constructor does not wait, and any exception
            // inside TryLogin is not observed here.
            TryLogin(0);
        }
        private async Task TryLogin(int _index)
        {

            // A device ID is generated and saved only when none is stored, and FirstTimeInstall
            // runs only in that case.
            if (string.IsNullOrEmpty(AppConfig.Instance.GetDeviceID()))
            {
                AppConfig.Instance.SetDeviceID(DeviceIDHelper.GetDeviceID());
                Utils.FirstTimeInstall();
            }


            // The index grows by one on each retry: 0, then 1, and so on, until SetBaseHost
            // returns false and the alert ends the chain.
            if (!HttpHelper.SetBaseHost(_index))
            {
                main.ShowAlert("error", "Unexpected Error Happen !\nContact Support");
                return;
            }
            HttpHelper.GetAsync(AppConfig.Instance.BuildApi(), (resultGet) =>
            {
                // The response must contain User.Status and every Settings link key read below, or
                // the indexing throws inside this callback.
                string loginStatus = resultGet["User"]["Status"].ToString();

                var socialLinks = new Dictionary<string, string>
                {
                    { "website", resultGet["Settings"]["v2_website"].ToString() },
                    { "telegram", resultGet["Settings"]["v2_telegram"].ToString() },
                    { "instagram", resultGet["Settings"]["v2_instagram"].ToString() },
                    { "youtube", resultGet["Settings"]["v2_youtube"].ToString() },
                    { "buy_account", resultGet["Settings"]["v2_buy_account"].ToString() },
                    { "forget_password", resultGet["Settings"]["v2_forget_password"].ToString() }
                };

                AppConfig.Instance.SetSocialLinks(socialLinks);



                // OK and FirstUse both lead to the dashboard. The service names come from the
                // cached server data, not from this response, with the MAP entry left out.
                if (loginStatus.Equals("OK") || loginStatus.Equals("FirstUse"))
                {
                    JObject serviceList = AppConfig.Instance.GetServerDataCache()["Services"] as JObject;
                    List<string> availableServices = new List<string>();

                    foreach (JProperty prop in serviceList.Properties())
                    {
                        if (prop.Name.Equals("MAP"))
                            continue;
                        availableServices.Add(prop.Name);
                    }
                    AppConfig.Instance.SetAvailableServices(availableServices);

                    AppConfig.Instance.Set("FirstLogin", resultGet["User"]["FirstLogin"].ToString());
                    AppConfig.Instance.Set("ExpiryDate", resultGet["User"]["ExpiryDate"].ToString());
                    main.SwitchToView("dashboard");
                }
                else if (loginStatus.Equals("app_locked"))
                {
                    main.ShowAlert("error", "App locked! You cant use this app anymore...!");
                }
                else if (loginStatus.Equals("update"))
                {
                    AppConfig.Instance.Set("DownloadLink", resultGet["Settings"]["v2_update_url"].ToString());
                    main.SwitchToView("update");
                }
                else if (loginStatus.Equals("Wrong") || loginStatus.Equals("Expired") || loginStatus.Equals("Locked"))
                {
                    // A status that matches none of these branches changes nothing, and the splash
                    // view stays shown.
                    main.SwitchToView("login");
                }
            }, (Error) =>
            {
                main.ShowAlert("error", "Unexpected Error Happen !\nContact Support");
            }, () =>
            {
                // Retries the whole check, including the device ID test, against the next host
                // index.
                TryLogin(_index + 1);
            });
        }

    }
}
