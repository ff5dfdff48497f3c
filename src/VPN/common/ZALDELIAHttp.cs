/*
 * Sends one keyed API call: the common fields merged with the caller's, serialized and encrypted,
 * then posted to each candidate address in turn until one gives a usable reply. The addresses come
 * from the stored key_api setting, decrypted into a domain list and a per-key path. Replies with
 * code 0 go to Success with their data, and other codes go to Failure with their message. Errors
 * move on to the next address, and the caller sees a failure only when the list is empty or used
 * up.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;

namespace VPN.common
{
    public class ZALDELIAHttp
    {
        private string mKey;
        private IResponse iResp;
        private int timeOut = 5;
        private string reqParams = "";

        public ZALDELIAHttp(string key, Dictionary<string, object> dict, IResponse resp, int _time = 5)
        {
            mKey = key;
            iResp = resp;
            timeOut = _time;
            var param = HttpHelper.BaseParams();
            if(dict != null)
            {
                foreach(var item in dict)
                {
                    // Dictionary.Add throws on a key already present, so a caller key that repeats
                    // a base field, such as timestamp, makes the constructor throw.
                    param.Add(item.Key, item.Value);
                }
            }
            reqParams = JsonConvert.SerializeObject(param);
        }

        public void AsyncRequest()
        {
            var url_arr = GetRequestInfo(); //地址列表
            // Runs on the calling thread; the callbacks have fired by the time this returns.
            UrlAsyncRequest(url_arr, 0);
        }

        private void UrlAsyncRequest(string[] UrlList,int reqIndex)
        {
            if(UrlList.Length == 0)
            {
                iResp.Failure(mKey, "您请求的地址不存在");
                return;
            } else if(reqIndex >= UrlList.Length)
            {
                iResp.Failure(mKey, "无法访问服务器");
                return;
            }
            // The per-client timeout is the constructor's _time, five seconds by default.
            var hClient = new HttpClient(new HttpClientHandler
            {
                UseProxy = false,
            }) { Timeout = TimeSpan.FromSeconds(timeOut) };

            // Set once a reply has been handed on, so that a callback's own failure is not taken
            // for the address's and sent to the next one.
            bool answered = false;
            try
            {
                var req_url = UrlList[reqIndex];
                var stringContent = new StringContent(HttpHelper.EncryptParamsForString(reqParams), Encoding.UTF8);
                var message = new HttpRequestMessage { Method = HttpMethod.Post, RequestUri = new Uri(req_url), Content = stringContent };
                var responseMessage = hClient.Send(message);
                responseMessage.EnsureSuccessStatusCode();
                var json_str = HttpHelper.DecryptResult(responseMessage.Content.ReadAsStringAsync().Result);
                var resp = JsonConvert.DeserializeObject<Dictionary<string, object>>(json_str);
                int code = Convert.ToInt32(resp["code"]);
                if (code == 0)
                {
                    answered = true;
                    if (resp.ContainsKey("data"))
                    {
                        iResp.Success(mKey, Convert.ToString(resp["data"]));
                    }
                    else
                    {
                        iResp.Success(mKey, "");
                    }
                }
                else
                {
                    var message_str = Convert.ToString(resp["message"]);
                    answered = true;
                    iResp.Failure(mKey, message_str);
                }
            }
            catch (Exception)
            {
                if (!answered)
                {
                    UrlAsyncRequest(UrlList, ++reqIndex);
                }
            }
            finally
            {
                hClient.Dispose();
            }
        }

        public string[] GetRequestInfo()
        {
            string[] url_list = Array.Empty<string>();
            try
            {
                var dft_key_api = AppConfigHelper.GetVal("key_api", "");
                if (!string.IsNullOrEmpty(dft_key_api))
                {
                    // The setting is stored encrypted like a reply and decrypts to JSON with a
                    // path object keyed by request key and a domain array.
                    var json_obj = JObject.Parse(HttpHelper.DecryptResult(dft_key_api));
                    var path_obj = json_obj.Value<JObject>("path");
                    var domain_obj = json_obj.Value<JArray>("domain");
                    // A key with no path entry throws here and, like any other failure in this
                    // method, leaves the list empty, so the request reports the empty-list
                    // failure.
                    var selected_path = path_obj.Value<JObject>(mKey).Value<string>("url");
                    if (!string.IsNullOrEmpty(selected_path) && domain_obj.Count > 0)
                    {
                        url_list = new string[domain_obj.Count];
                        for (int i = 0; i < domain_obj.Count; i++)
                        {
                            // Domain and path are joined with no separator added: domain A and
                            // path /p give A/p, one address per domain in stored order.
                            url_list[i] = string.Format("{0}{1}", domain_obj[i], selected_path); 
                        }
                    }
                }
            }
            catch
            {
            }
            return url_list;
        }
    }
}
