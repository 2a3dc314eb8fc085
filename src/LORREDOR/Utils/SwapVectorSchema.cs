/*
 * Bit flags, one bit each, pairing a component letter with a slot 0 to 2; the six named orders
 * each combine three flags.
 */
namespace LORREDOR.Utils
{
    public enum SwapVectorSchema
    {
		NONE = 0x0,
        X0 = 0x1,
        X1 = 0x2,
        X2 = 0x4,
        Y0 = 0x8,
        Y1 = 0x10,
        Y2 = 0x20,
        Z0 = 0x40,
        Z1 = 0x80,
        Z2 = 0x100,
        /// <summary>
        /// The nth letter of each name takes slot n, so XYZ is 0x1 | 0x10 | 0x100 = 0x111, which is
        /// 273.
        /// </summary>
        XYZ = X0 | Y1 | Z2,
        ZXY = Z0 | X1 | Y2,
        YZX = Y0 | Z1 | X2,
        ZYX = Z0 | Y1 | X2,
        YXZ = Y0 | X1 | Z2,
        XZY = X0 | Z1 | Y2
    }
}
