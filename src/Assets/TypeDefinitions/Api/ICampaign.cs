/*
 * Campaign name with start and end dates, set by Populate from a serialized string.
 */
using System;

using Newtonsoft.Json;
public interface ICampaign
{
    void Populate(string serializedSource);
    
    string Name { get; }
    
    DateTime StartDate { get; }
    
    DateTime EndDate { get; }
}
