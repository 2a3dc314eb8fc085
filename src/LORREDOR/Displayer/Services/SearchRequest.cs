/*
 * Merges identical pending search requests. A request is identified by its URI plus an MD5 hash of
 * its POST body. Create either registers a new request in a static id pool and a mirror list, or
 * adds the callback to a pending identical request and returns null. Destroy removes a request
 * from both, after which an identical request counts as new again.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace LORREDOR.Displayer.Services
{
    class SearchRequest
    {

        public int id; // allowed to modify "id" because only used there.
        public string requestUri;
        public byte[] postDataHash;

        public Action<List<IElement>, List<string>> responseCallback;

        public SearchRequest(string requestUri, byte[] postData, Action<List<IElement>, List<string>> responseCallback)
        {
            // Stays -1 until Create gets an id from the pool; a merged duplicate never gets one.
            id = -1;
            this.requestUri = requestUri;
            // Only the digest is kept, and postData must not be null.
            this.postDataHash = md5.ComputeHash(postData);
            this.responseCallback = responseCallback;
        }

        static IdPool<SearchRequest> m_searchRequests = new IdPool<SearchRequest>();
        static List<SearchRequest> m_searchRequestsList = new List<SearchRequest>();  // List mirror of the pool, used for iteration
        static MD5 md5 = new MD5CryptoServiceProvider();      // To hash the POST to compare two requests

        public static SearchRequest Create(string searchRequestApiUri, byte[] postData, Action<List<IElement>, List<string>> responseCallback)
        {
            SearchRequest newRequest = new SearchRequest(searchRequestApiUri, postData, responseCallback);

            // Find duplicates
            for (int i = 0; i < m_searchRequestsList.Count; i++)
            {
                SearchRequest request = m_searchRequestsList[i];
                if (request.HasSameContent(newRequest))
                {
                    Logger.Log("SAME service request, ADDING callback to request with id : " + request.id + "\n", Logger.DebugMask.Network);                
                    // Delegate combination: one response then calls every merged callback, in the
                    // order they were added.
                    request.responseCallback += responseCallback;
                    return null;
                }    
            }
            newRequest.id = m_searchRequests.AddObject(newRequest);
            m_searchRequestsList.Add(newRequest);
            return newRequest;
        }

        public static void Destroy(SearchRequest searchRequest)
        {
            m_searchRequests.RemoveObject(searchRequest.id);
            m_searchRequestsList.Remove(searchRequest);
        }

        public bool HasSameContent(SearchRequest searchRequest)
        {
            if (!requestUri.Equals(searchRequest.requestUri))
            {
                return false;
            }
            return ByteUtils.ByteArrayEquals(postDataHash, searchRequest.postDataHash);
        }

        /// <summary>
        /// Searches the mirror list in order and returns null for an unknown or destroyed id.
        /// </summary>
        public static SearchRequest GetServiceRequest(int id)
        {
            SearchRequest foundRequest = null;
            for (int i = 0; i < m_searchRequestsList.Count; i++)
            {
                foundRequest = m_searchRequestsList[i];
                if (foundRequest.id == id)
                {
                    return foundRequest;
                }
            }
            return null;
        }
    }
}
