/*
 * Fetches the user's access-control privileges over the network and passes them to a
 * caller-supplied callback. Request stores the callback and sends the request, and the answer
 * handler fills the injected privileges object from the response text, or passes null on any
 * failure.
 */
using System;

public interface IUserPrivilegesRequester {
  void Request(Action<IUserPrivileges> onUserPrivilegesAvailable);
}

public class UserPrivilegesRequester : IUserPrivilegesRequester {
  private readonly INetwork _network;
  private readonly API _api;
  private Action<IUserPrivileges> _onUserPrivilegesAvailable;
  private IUserPrivileges _userPrivileges;

  private UserPrivilegesRequester(INetwork network, API api, IUserPrivileges userPrivileges) {
    _network = network;
    _api = api;
    _userPrivileges = userPrivileges;  
  }

  public void Request(Action<IUserPrivileges> onUserPrivilegesAvailable) {
    // Only one callback is held, so a later Request replaces it before earlier answers arrive.
    _onUserPrivilegesAvailable = onUserPrivilegesAvailable ?? throw new ArgumentNullException(nameof(onUserPrivilegesAvailable));
    _network.SendRequestAsync(_api.Url + "/privates/user/acl", OnUserPrivilegesRequestAnswered);
  }

  private void OnUserPrivilegesRequestAnswered(IHttpResponse response) {
    // On success the callback receives the same injected instance that Populate fills in place.
    IUserPrivileges result = _userPrivileges;
    if (response.StatusDone) {
      try {
        _userPrivileges.Populate(response.Text);
      } catch (Exception e) {
        Logger.LogError("User privileges deserialization failed: " + e.Message + "\nSerialized content: " +
                        response.Text);
        result = null;
      }
    }
    else {
      Logger.LogError("Error requesting : " + response.RequestURI + "\n");
      result = null;
    }
    
    if (result is not null) {
      Logger.Log("User Privileges successfully retrieved!");
    }

    // Called on every answer, with null when the request or parsing failed.
    _onUserPrivilegesAvailable(result);
  }
}
