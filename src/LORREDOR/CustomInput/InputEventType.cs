/*
 * Defines input event codes and the three mouse buttons; each event code keeps a device byte above
 * bit 24 and a small action number in the low bits.
 */
namespace LORREDOR.CustomInput
{
    public enum InputEventType
    {
        None = 0,
        /// <summary>
        /// Byte 0x01 shifted by 24 and OR'd with action 1 gives 0x01000001, which is 16777217.
        /// </summary>
        KeyDown = (0x01 << 24) | 1,
        KeyUp = (0x01 << 24) | 2,
        KeyPressed = (0x01 << 24) | 3,
        MouseButtonDown = (0x10 << 24) | 1,
        MouseButtonUp = (0x10 << 24) | 2,
        MouseButtonPressed = (0x10 << 24) | 3,
        MouseScroll = (0x10 << 24) | 4
    }

    public enum MouseButton
    {
        Left,
        Right,
        Middle
    }
}
