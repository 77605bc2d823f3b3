// STAND-IN for the board's GPIO SDK (a device), which can't be had: nothing is wired to the pins, so
// every pin reads 0 (no signal).
namespace GPIOHelper
{
    public static class GPIO
    {
        /// <param name="address">the GPIO port's address</param>
        /// <returns>the level of one pin: 1 when a signal is on it</returns>
        public static int GetValue(ushort address, ushort pin)
        {
            return 0;
        }
    }
}
