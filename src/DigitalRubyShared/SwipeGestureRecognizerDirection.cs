/*
 * Swipe directions, numbered implicitly from zero: Left is 0 and Any is 4.
 */
namespace DigitalRubyShared
{
    public enum SwipeGestureRecognizerDirection
    {
        Left,
        Right,
        Down,
        Up,
        Any
    }
}
