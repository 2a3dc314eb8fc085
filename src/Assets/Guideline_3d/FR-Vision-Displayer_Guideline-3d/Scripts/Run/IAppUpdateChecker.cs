/*
 * Reports days left before an update is required, and per-platform update links.
 */
using UnityEngine;

public interface IAppUpdateChecker
{
    bool TryGetDaysLeftBeforeUpdateRequired(out int daysLeft);

    string GetUpdateUrl(RuntimePlatform platform);
}
