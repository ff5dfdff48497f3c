/*
 * Fetches the user_info record with the current token as soon as it is constructed; on success it
 * stores the user through HttpHelper.SetUser before passing the raw reply on.
 */
using System.Collections.Generic;

namespace VPN.common
{
    public class UserApi : IResponse
    {
        private UserApiResp resp;
        public UserApi(UserApiResp _resp)
        {
            this.resp = _resp;
            // With no current user the token sent is null.
            var param = new Dictionary<string, object>
            {
                { "token", AppConfig.User?.Token }
            };
            var userInfoHttp = new ZALDELIAHttp("user_info", param, this);
            userInfoHttp.AsyncRequest();
        }

        public void Failure(string key, string error)
        {
            resp?.UserApiFailure(error);
        }

        public void Success(string key, string result)
        {
            HttpHelper.SetUser(result);
            resp?.UserApiSuccess(result);
        }
    }
}
