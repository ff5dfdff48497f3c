/*
 * Posts the encrypted common request fields to each address in the comma-separated
 * AppConfig.init_url in turn, until one of them gives a usable reply. Code 0 goes to the IResponse
 * as Success with its data, and any other code goes as Failure with its message. Network, status,
 * decryption or parse errors move on to the next address, and the caller hears a failure only
 * after the last one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace VPN.common
{
    public class GetApi
    {
        private string mKey;
        private IResponse iResp;
        private int timeOut = 5;
        private string reqParams = "";

        public GetApi(IResponse resp)
        {
            mKey = "geturl";
            iResp = resp;
            var dict = HttpHelper.BaseParams();
            // Serialized once, so every address and every later call sends the same body with the
            // constructor's timestamp.
            reqParams = JsonConvert.SerializeObject(dict);
        }

        public void BeginRequest(int reqIndex)
        {
            var url_arr = AppConfig.init_url.Split(",");
            if(url_arr.Length == 0)
            {
                iResp.Failure(mKey, "您请求的地址不存在");
                return;
            } else if(reqIndex >= url_arr.Length)
            {
                iResp.Failure(mKey, "无法访问服务器");
                return;
            }
            HttpClientHandler clientHandler = new HttpClientHandler
            {
                UseProxy = false,
            };
            var req_url = url_arr[reqIndex];
            // Each address gets its own client with a five-second limit, so three addresses that
            // all time out take about 15 seconds before the final failure.
            var hClient = new HttpClient(clientHandler) { Timeout = TimeSpan.FromSeconds(timeOut) };
            // Set once a reply has been handed on, so that a callback's own failure is not taken
            // for the address's and sent to the next one.
            bool answered = false;
            try
            {
                var stringContent = new StringContent(HttpHelper.EncryptParamsForString(reqParams), Encoding.UTF8);
                var message = new HttpRequestMessage { Method = HttpMethod.Post, RequestUri = new Uri(req_url), Content = stringContent };
                var responseMessage = hClient.Send(message);
                responseMessage.EnsureSuccessStatusCode();
                var json_str = HttpHelper.DecryptResult(responseMessage.Content.ReadAsStringAsync().Result);
                // An empty body decrypts to an empty string, which deserializes to null; the
                // lookup below then throws and the next address is tried.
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
                    // A non-zero code without a message key throws before answered is set, so that
                    // reply also sends the request on to the next address.
                    var message_str = Convert.ToString(resp["message"]);
                    answered = true;
                    iResp.Failure(mKey, message_str);
                }
            }
            catch (Exception)
            {
                if (!answered)
                {
                    BeginRequest(++reqIndex);
                }
            }
            finally
            {
                hClient.Dispose();
            }
        }
    }
}
