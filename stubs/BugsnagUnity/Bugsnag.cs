// Stand-in for BugsnagUnity.Bugsnag (Bugsnag error-reporting service for Unity): keeps reports in memory and logs them, sending nothing.
using System;
using System.Collections.Generic;
using BugsnagUnity.Payload;
using UnityEngine;

namespace BugsnagUnity
{
    public static class Bugsnag
    {
        private static Configuration _configuration;
        private static User _user;
        private static readonly List<Func<IEvent, bool>> _onErrorCallbacks = new List<Func<IEvent, bool>>();
        private static readonly Dictionary<string, Dictionary<string, object>> _metadata =
            new Dictionary<string, Dictionary<string, object>>();
        private static readonly List<IEvent> _events = new List<IEvent>();

        /// <summary>The reports kept since the start, newest last.</summary>
        public static IReadOnlyList<IEvent> Events => _events;

        public static void Start(Configuration configuration)
        {
            _configuration = configuration;
            Debug.Log("[Bugsnag] started for app version " + configuration.AppVersion + " (reports are kept locally)");
        }

        public static void AddOnError(Func<IEvent, bool> callback)
        {
            _onErrorCallbacks.Add(callback);
        }

        public static void SetUser(string id, string email, string name)
        {
            _user = new User(id, email, name);
        }

        public static void AddMetadata(string section, string key, object value)
        {
            if (!_metadata.TryGetValue(section, out var values))
            {
                _metadata[section] = values = new Dictionary<string, object>();
            }
            values[key] = value;
        }

        public static void Notify(Exception exception)
        {
            if (_configuration == null)
            {
                return;
            }
            var metadata = new Dictionary<string, Dictionary<string, object>>();
            foreach (var section in _metadata)
            {
                metadata[section.Key] = new Dictionary<string, object>(section.Value);
            }
            var report = new Event(new Error(exception), _user, metadata);
            foreach (var callback in _onErrorCallbacks)
            {
                if (!callback(report))
                {
                    return;
                }
            }
            _events.Add(report);
            Debug.Log("[Bugsnag] kept report " + report.Errors[0].ErrorMessage + " (grouping " + report.GroupingHash
                      + ", user " + _user?.Id + ")");
        }
    }
}
