/*
 * Collects user privileges, user infos and item types from three requesters and delivers them
 * together to one callback. Request stores the callback and starts all three requests. Each answer
 * returns through the generic OnRequestDone, which files it by its type argument and sets a done
 * flag. Once all three flags are set, the callback runs.
 */
using System;

public class ConfigRequester : IConfigRequester
{
    /// <summary>
    /// Set by Request before any requester starts, since a requester may answer inside its own
    /// Request call.
    /// </summary>
    private Action<IUserPrivileges, IUserInfos, ILocales, IItemTypes, bool> _onConfigReceivedCallback;

    private readonly IUserPrivilegesRequester _userPrivilegesRequester;
    private readonly IUserInfosRequester      _userInfosRequester;
    private readonly IItemTypesRequester      _itemTypesRequester;

    private IUserInfos       _userInfos;
    private IUserPrivileges  _userPrivileges;
    private IItemTypes       _itemTypes;

    private const bool _isHDClient = false;
    
    private bool _userPrivilegesRequestDone;
    private bool _userInfosRequestDone;
    private bool _itemTypesRequestDone;

    private ConfigRequester(IUserPrivilegesRequester userPrivilegesRequester, 
                            IUserInfosRequester      userInfosRequester, 
                            IItemTypesRequester      itemTypesRequester)
    {
        _userPrivilegesRequester = userPrivilegesRequester;
        _userInfosRequester      = userInfosRequester;
        _itemTypesRequester      = itemTypesRequester;
    }

    public void Request(Action<IUserPrivileges, IUserInfos, ILocales, IItemTypes, bool> onConfigReceivedCallback)
    {
        _onConfigReceivedCallback = onConfigReceivedCallback ?? throw new ArgumentNullException(nameof(onConfigReceivedCallback));

        // OnRequestDone accepts the three answers in any order.
        RequestUserPrivileges();
        RequestUserInfos();
        RequestItemTypes();
    }

    private void RequestUserPrivileges()
    {
        try
        { _userPrivilegesRequester.Request(OnRequestDone); }
        catch(Exception e)
        { 
            // A requester that throws is logged and counted as answered with null, so the callback
            // still fires, with null in that slot.
            Logger.LogError("Error requesting user privileges " + e);
            OnRequestDone<IUserPrivileges>(null);
        }
    }

    private void RequestUserInfos()
    {
        try
        { _userInfosRequester.Request(OnRequestDone); }
        catch(Exception e)
        {
            Logger.LogError("Error requesting user infos " + e);
            OnRequestDone<IUserInfos>(null); 
        }
    }

    private void RequestItemTypes()
    {
        try
        { _itemTypesRequester.Request(OnRequestDone); }
        catch(Exception e)
        { 
            Logger.LogError("Error requesting item types " + e);
            OnRequestDone<IItemTypes>(null);
        }
    }

    /// <summary>
    /// T, inferred from each requester's callback type, picks the slot to fill. For example, if
    /// item types throws after the other two have answered, this call stores null, sets the last
    /// flag and fires the callback.
    /// </summary>
    private void OnRequestDone<T>(T result)
    {
        if(typeof(T) == typeof(IUserPrivileges)) 
        { 
            _userPrivileges = (IUserPrivileges)(object)result;
            _userPrivilegesRequestDone = true;
        }
        if(typeof(T) == typeof(IUserInfos)) 
        { 
            _userInfos = (IUserInfos)(object)result;
            _userInfosRequestDone = true;
        }
        if(typeof(T) == typeof(IItemTypes)) 
        {
            _itemTypes = (IItemTypes)(object)result;
            _itemTypesRequestDone = true;
        }

        if(_userPrivilegesRequestDone && _userInfosRequestDone && _itemTypesRequestDone) 
            OnAllRequestsDone();
    }

    /// <summary>
    /// Locales are never requested here, so that argument is always its default value.
    /// </summary>
    private void OnAllRequestsDone() => _onConfigReceivedCallback(_userPrivileges, _userInfos, default, _itemTypes, _isHDClient);
}
