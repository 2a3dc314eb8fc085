// Stand-in for a BugsnagUnity.Payload event (Bugsnag error-reporting service for Unity): what one report holds.
using System.Collections.Generic;

namespace BugsnagUnity.Payload
{
    internal class Event : IEvent
    {
        private readonly User _user;
        private readonly Dictionary<string, Dictionary<string, object>> _metadata;

        public List<IError> Errors { get; }
        public string GroupingHash { get; set; }

        public Event(IError error, User user, Dictionary<string, Dictionary<string, object>> metadata)
        {
            Errors = new List<IError> { error };
            _user = user;
            _metadata = metadata;
        }

        public User GetUser()
        {
            return _user;
        }

        public object GetMetadata(string section, string key)
        {
            return _metadata.TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : null;
        }
    }
}
