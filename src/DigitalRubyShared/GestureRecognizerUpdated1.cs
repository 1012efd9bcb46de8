/*
 * Callback signature that receives a gesture recognizer together with a collection of touches.
 */
using System.Collections.Generic;

namespace DigitalRubyShared
{
    public delegate void GestureRecognizerUpdated(GestureRecognizer gesture, System.Collections.Generic.ICollection<GestureTouch> touches);
}
