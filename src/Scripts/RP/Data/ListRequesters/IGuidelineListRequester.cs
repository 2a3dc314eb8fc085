/*
 * Contract for requesting filtered guidelines, handed to a callback with a list of strings.
 */
using System;
using System.Collections.Generic;

public interface IGuidelineListRequester
{
    void Request(IGuidelineFilter filter, Action<List<IGuideline>, List<string>> onGuidelinesReceived);
}
