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
    _onUserPrivilegesAvailable = onUserPrivilegesAvailable ?? throw new ArgumentNullException(nameof(onUserPrivilegesAvailable));
    _network.SendRequestAsync(_api.Url + "/privates/user/acl", OnUserPrivilegesRequestAnswered);
  }

  private void OnUserPrivilegesRequestAnswered(IHttpResponse response) {
    if (response.StatusDone) {
      try {
        _userPrivileges.Populate(response.Text);
      } catch (Exception e) {
        Logger.LogError("User privileges deserialization failed: " + e.Message + "\nSerialized content: " +
                        response.Text);
        _userPrivileges = null;
      }
    }
    else {
      Logger.LogError("Error requesting : " + response.RequestURI + "\n");
      _userPrivileges = null;
    }
    
    if (_userPrivileges is not null) {
      Logger.Log("User Privileges successfully retrieved!");
    }

    _onUserPrivilegesAvailable(_userPrivileges);
  }
}
