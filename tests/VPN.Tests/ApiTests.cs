/*
 * Tests the provider API clients against a LoopbackApi that speaks their encrypted format. The
 * class is its own IResponse: each Success or Failure call appends "ok key data" or "error key
 * message" to answers. The assertions follow each request call directly, so they rely on the
 * answer having arrived by the time the call returns. Address lists start with a dead address to
 * show that a client moves on to the next one.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using VPN.common;
using Xunit;

namespace VPN.Tests
{
    public class ApiTests : IResponse
    {
        private readonly List<string> answers = new List<string>();

        void IResponse.Success(string key, string result)
        {
            answers.Add("ok " + key + " " + result);
        }

        void IResponse.Failure(string key, string error)
        {
            answers.Add("error " + key + " " + error);
        }

        [Fact]
        public void GetApiFallsBackToTheNextAddressAndHandsOnTheData()
        {
            string sent = null;
            using var api = new LoopbackApi((path, request) =>
            {
                sent = request;
                return "{\"code\":0,\"data\":{\"domain\":[\"http://a.example\"]}}";
            });
            // Comma-separated addresses are tried in order; the dead one fails at once and the
            // second answers.
            AppConfig.init_url = LoopbackApi.DeadAddress + "/geturl," + api.Address + "/geturl";

            new GetApi(this).BeginRequest(0);

            // answers[0] is "ok geturl " followed by the data object, so the JSON starts at index
            // 10.
            Assert.Equal("ok geturl", answers[0].Substring(0, 9));
            Assert.Equal("http://a.example", JObject.Parse(answers[0].Substring(10))["domain"][0].ToString());
            Assert.Equal(AppConfig.brand_id, JObject.Parse(sent)["brand_id"].ToString());
        }

        [Fact]
        public void GetApiReportsTheServersErrorMessage()
        {
            // A nonzero code turns into a failure carrying the server's message.
            using var api = new LoopbackApi((path, request) => "{\"code\":3,\"message\":\"brand unknown\"}");
            AppConfig.init_url = api.Address + "/geturl";

            new GetApi(this).BeginRequest(0);

            Assert.Equal(new[] { "error geturl brand unknown" }, answers);
        }

        [Fact]
        public void GetApiFailsWhenNoAddressAnswers()
        {
            AppConfig.init_url = LoopbackApi.DeadAddress + "/geturl";

            new GetApi(this).BeginRequest(0);

            Assert.Equal(new[] { "error geturl 无法访问服务器" }, answers);
        }

        [Fact]
        public void RequestsGoToTheCachedDomainsWithTheKeysPath()
        {
            string sent = null;
            using var api = new LoopbackApi((path, request) =>
            {
                sent = path + " " + JObject.Parse(request)["username"];
                return "{\"code\":0,\"data\":{\"username\":\"alice\",\"usertype\":\"1\"}}";
            });
            // The cached key holds encrypted JSON with a domain list and a path per key, so login
            // goes to /api/login on the first domain that answers.
            AppConfigHelper.SetVal("key_api", HttpHelper.EncryptParamsForString(
                "{\"domain\":[\"" + LoopbackApi.DeadAddress + "\",\"" + api.Address + "\"],\"path\":{\"login\":{\"url\":\"/api/login\"}}}"));

            new ZALDELIAHttp("login", new Dictionary<string, object> { { "username", "alice" } }, this).AsyncRequest();

            Assert.Equal("/api/login alice", sent);
            Assert.Equal("1", JObject.Parse(answers[0].Substring(9))["usertype"].ToString());
        }

        [Fact]
        public void RequestsFailWithoutCachedAddresses()
        {
            // With an empty key there is no domain to try, so the request fails at once.
            AppConfigHelper.SetVal("key_api", "");

            new ZALDELIAHttp("line_list", null, this).AsyncRequest();

            Assert.Equal(new[] { "error line_list 您请求的地址不存在" }, answers);
        }

        [Fact]
        public void SettingsAndLanguageChoiceAreKeptBetweenRuns()
        {
            AppConfigHelper.SetVal("key_line_type", "2");
            LanguageHelper.Instance().SetSelectedLanguage("de");

            Assert.Equal("2", AppConfigHelper.GetVal("key_line_type", "1"));
            // A key never set returns the given default.
            Assert.Equal("0", AppConfigHelper.GetVal("part", "0"));
            Assert.Equal("de", LanguageHelper.Instance().GetSelectedLanguage());
            Assert.Equal("de", LanguageHelper.Instance().GetCurrentFlag());

            // A code not in the language list is not adopted.
            LanguageHelper.Instance().SetSelectedLanguage("xx");
            Assert.NotEqual("xx", LanguageHelper.Instance().GetSelectedLanguage());
        }
    }
}
