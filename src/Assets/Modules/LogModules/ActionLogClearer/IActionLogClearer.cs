/*
 * Contract for clearing the action log, with the outcome reported through a bool callback.
 */
using System;

public interface IActionLogClearer
{
    void ClearActionsLog(Action<bool> onActionsLogCleared);
}
