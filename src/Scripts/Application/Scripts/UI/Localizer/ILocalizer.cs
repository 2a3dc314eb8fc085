/*
 * Contract for turning keys, dates and Unix timestamps into text for one configured locale.
 */
using System;

public interface ILocalizer
{
	bool IsInitialized { get;  }
	void Init(Translation translation, string userMeasureUnit);
	string Localize(string key);
	string Localize(DateTime date, bool includeTime = false);
	string UnixTimeStampToLocalizedDate(double timestamp);
}
