/*
 * Contract for fetching a campaign by id and returning it through a callback.
 */
using System;
namespace DALTETEC.Module
{
    public interface ICampaignRequester
    {   
        public void Request(string campaignId, Action<ICampaign> onCampaignReceived);
    }
}
