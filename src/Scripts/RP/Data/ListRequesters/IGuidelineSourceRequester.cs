/*
 * Contract for requesting a string for a guideline id, delivered to a callback.
 */
using System;

public interface IGuidelineSourceRequester
{
    void Request(string guidelineId, Action<string> onSourceAvailable);
}
