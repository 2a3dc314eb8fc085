/*
 * Fetches a campaign by id over the network and passes it to a caller's callback. Request stores
 * the callback and sends an asynchronous request. OnCampaignAvailable then fills the campaign
 * object given at construction and invokes the stored callback with it, or with null on failure.
 */
using System;
using UnityEngine;
namespace DALTETEC.Module
{
    public class CampaignRequester : ICampaignRequester
    {
        private readonly INetwork _network;
        private readonly API _api;

        private ICampaign _campaign; 
        private Action<ICampaign> _onCampaignReceived;
        private CampaignRequester(INetwork network, ICampaign campaign, API api)
        {
            _network = network;
            _campaign = campaign;
            _api = api;   
        }

        public void Request(string campaignId, Action<ICampaign> onCampaignReceived)
        {
            // Only the latest callback is kept, so a response that arrives after a newer Request
            // goes to the newer callback.
            _onCampaignReceived = onCampaignReceived ?? throw new ArgumentNullException(nameof(onCampaignReceived));
            _network.SendRequestAsync(_api.Url + "/guidelines/campaigns/" + campaignId, OnCampaignAvailable);
        }

        private void OnCampaignAvailable(IHttpResponse response)
        {
            ICampaign result = _campaign;
            if (response.StatusDone)
            {
                try
                {
                    // Populates the shared instance in place, so every successful response hands
                    // the callback the same object.
                    _campaign.Populate(response.Text);
                }
                catch (Exception e)
                {
                    Logger.LogError("Campaign deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
                    result = null;
                }
            }
            else
            {
                Logger.LogError("Error requesting : " + response.RequestURI + "\n");
                result = null;
            }

            _onCampaignReceived?.Invoke(result);
        }
    }
}
