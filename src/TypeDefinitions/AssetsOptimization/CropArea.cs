/*
 * JSON crop rectangle whose centre and size are stored scaled by 1000; Center and Size return them
 * divided by 1000f.
 */
using Newtonsoft.Json;
using UnityEngine;

public class CropArea
{
    [JsonProperty(PropertyName = "centerX")]
    private float _centerX;
    [JsonProperty(PropertyName = "centerY")]
    private float _centerY;
    [JsonProperty(PropertyName = "width")]
    private float _width;
    [JsonProperty(PropertyName = "height")]
    private float _height;

    public bool TopLeftOrigin = true;

    public Vector2 Center
    {
        get
        {
            // Example: centerX 250 and centerY 500 give (0.25, 0.5).
            return new Vector2(_centerX, _centerY) / 1000f;
        }
    }

    public Vector2 Size
    {
        get
        {
            return new Vector2(_width, _height) / 1000f;
        }
    }
}
