using System;
using Newtonsoft.Json;

/// <summary>
/// Element Class
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Element : IElement
{
    /// <summary>
    /// Gets the element's unique identifier.
    /// </summary>
    /// <value>The element's unique identifier.</value>
    [JsonProperty(PropertyName = "id")]
    public string Id { get; private set; }

    /// <summary>
    /// Gets the element's human readable name.
    /// Can have spaces.
    /// </summary>
    /// <value>The element's human readable name.</value>
    [JsonProperty(PropertyName = "name")]
    public string Name { get; private set; }

    /// <summary>
    /// Gets the type of the element.
    /// </summary>
    /// <value>The type of the element.</value>
    [JsonProperty(PropertyName = "type")]
    public string Type { get; private set; }

    /// <summary>
    /// Gets the state of the element.
    /// The state has informations about the creation and update process of this element.
    /// </summary>
    /// <value>The state of the element.</value>
    [JsonProperty(PropertyName = "state")]
    protected State State;

    /// <summary>
    /// Gets the id of the oculus user that created the element
    /// </summary>
    /// <value>The creator's oculus id.</value>
    public string CreatorId
    {
        // Each failed step below logs an error on every read and returns string.Empty, so callers
        // get an empty id rather than an exception.
        get
        {
            if (State == null)
            {
                Logger.LogError("Element " + Id + " state could not be deserialized! CreatorId is not available");
                return string.Empty;
            }

            if (State.CreationInfo == null)
            {
                Logger.LogError("Element " + Id + " creation info could not be deserialized! CreatorId is not available");
                return string.Empty;
            }

            if (State.CreationInfo.User == null)
            {
                Logger.LogError("Element " + Id + " creator id could not be deserialized!");
                return string.Empty;
            }

            // This line is reached only when State, CreationInfo and User are all set. If User
            // carries no id, the result is null and nothing is logged.
            return State.CreationInfo?.User?.Id;
        }
    }

    /// <summary>
    /// Gets the date when this element was created (in case it was created)
    /// </summary>
    /// <value>The date of creation.</value>
    public DateTime? CreationDate { get { return State?.CreationInfo?.Date; } }

    /// <summary>
    /// Gets the date when this element was last updated (in case it was updated).
    /// </summary>
    /// <value>The date of last modification.</value>
    public DateTime? LastUpdateDate { get { return State?.UpdateInfo?.Date; } }
}
