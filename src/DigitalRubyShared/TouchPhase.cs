/*
 * Touch phases are numbered explicitly, and Unknown is zero, so it is the enum's default value.
 */
namespace DigitalRubyShared
{
    public enum TouchPhase
    {
        Unknown = 0,
        Began = 1,
        Stationary = 2,
        Moved = 3,
        Ended = 4,
        Cancelled = 5
    }
}
