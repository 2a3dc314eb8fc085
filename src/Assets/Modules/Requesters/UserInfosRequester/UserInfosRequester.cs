/*
 * Requests the user's infos from the API and fills the shared IUserInfos instance with the
 * response body. The stored callback receives that instance on success, or null when the status is
 * not 2xx or Populate throws.
 */
using System;

public class UserInfosRequester : IUserInfosRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly IUserInfos _userInfos;
    private Action<IUserInfos> _onUserInfosAvailable;

    private UserInfosRequester(INetwork network, API api, IUserInfos userInfos)
    {
        _network = network;
        _api = api;
        _userInfos = userInfos;
    }

    public void Request(Action<IUserInfos> onUserInfosAvailable)
    {
        // A new Request replaces the stored callback, so overlapping requests both answer the
        // latest one.
        _onUserInfosAvailable = onUserInfosAvailable ?? throw new ArgumentNullException(nameof(onUserInfosAvailable));
        _network.SendRequestAsync(_api.Url + "/privates/user/me", OnUserInfosRequestAnswered);
    }

    private void OnUserInfosRequestAnswered(IHttpResponse response)
    {
        IUserInfos result = _userInfos;
        if (response.StatusDone)
        {
            try
            {
                // Populate parses the body into the same instance the callback receives.
                _userInfos.Populate(response.Text);
            }
            catch (Exception e)
            {
                Logger.LogError("User infos deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
                result = null;
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            result = null;
        }

        _onUserInfosAvailable(result);
    }
}
