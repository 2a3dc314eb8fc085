/*
 * Serializable texture rotate and flip choices; NONE is last at 5, so the zero default is
 * TURN_LEFT_90.
 */
using System;

[Serializable]
public enum TextureRotate
{ 
    TURN_LEFT_90, 
    TURN_RIGHT_90, 
    TURN_180, 
    FLIP_VERTICAL, 
    FLIP_HORIZONTAL, 
    NONE 
}
