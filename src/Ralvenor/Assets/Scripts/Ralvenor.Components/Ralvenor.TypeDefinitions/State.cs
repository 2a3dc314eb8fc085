using Newtonsoft.Json;
using System;

/// <summary>
/// State class of an element coming from the API. This class is used in this structure:
/// State(Creation/Updating) -> User -> Id.
/// </summary>
public class State
{
    /// <summary>
    /// Gets the state creation info.
    /// </summary>
    /// <value>The state creation info.</value>
    [JsonProperty(PropertyName = "created")]
    public ModificationInfo CreationInfo { get; private set; }

    /// <summary>
    /// Gets the state update info.
    /// </summary>
    /// <value>The state update info.</value>
    [JsonProperty(PropertyName = "updated")]
    public ModificationInfo UpdateInfo { get; private set; }

    /// <summary>
    /// Gets the current enabled state.
    /// </summary>
    /// <value>The enabled state.</value>
    [JsonProperty(PropertyName = "enabled")]
    public string IsEnabled { get; private set; }

    /// <summary>
    /// Gets the current archived state.
    /// </summary>
    /// <value>The archived state.</value>
    [JsonProperty(PropertyName = "archived")]
    public string IsArchived { get; private set; }

    /// <summary>
    /// Creation or update info Class
    /// </summary>
    public class ModificationInfo
    {
        /// <summary>
        /// Gets the registered user.
        /// </summary>
        /// <value>The registered user.</value>
        [JsonProperty(PropertyName = "user")]
        public UserId User { get; private set; }

        /// <summary>
        /// Gets the date information.
        /// </summary>
        /// <value>The date information.</value>
        [JsonProperty(PropertyName = "date")]
        public DateTime? Date { get; private set; }

        /// <summary>
        /// Class used to transport the user id.
        /// </summary>
        public class UserId
        {
            /// <summary>
            /// Gets the identifier.
            /// </summary>
            /// <value>The identifier.</value>
            [JsonProperty(PropertyName = "id")]
            public string Id { get; private set; }
        }
    }
}
