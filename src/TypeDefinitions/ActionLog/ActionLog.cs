/*
 * Holds one action string, set only at construction and serialized as JSON "action".
 */
using Newtonsoft.Json;

public class ActionLog : IActionLog
{
    [JsonProperty(PropertyName = "action")]
    public string Action
    {
        get;
    }

    private ActionLog(string action)
    {
        Action = action;
    }
}
