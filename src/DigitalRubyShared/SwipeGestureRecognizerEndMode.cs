/*
 * Three end modes for swipe recognition, numbered implicitly from zero to two.
 */
namespace DigitalRubyShared
{
    public enum SwipeGestureRecognizerEndMode
    {
        EndImmediately,
        EndContinusously,
        EndWhenTouchEnds
    }
}
