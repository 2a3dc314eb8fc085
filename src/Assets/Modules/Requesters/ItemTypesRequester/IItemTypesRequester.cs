/*
 * Requests item types and passes the result to a callback.
 */
using System;

public interface IItemTypesRequester
{
    void Request(Action<IItemTypes> onItemTypesAvailable);
}
