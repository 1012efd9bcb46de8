/*
 * Gesture recognizer states use distinct power-of-two values, so several can be combined as bit
 * flags.
 */
namespace DigitalRubyShared
{
    public enum GestureRecognizerState
    {
        Possible = 1,
        Began = 2,
        Executing = 4,
        Ended = 8,
        EndPending = 16,
        Failed = 32
    }

    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);
}
