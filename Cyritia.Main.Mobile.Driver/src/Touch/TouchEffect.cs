namespace Cyritia.Main.Mobile.Driver.Touch
{
    public enum TouchActionType
    {
        Pressed,
        Moved,
        Released,
        Cancelled
    }

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { get; }
        public TouchActionType Type { get; }
        public Point Location { get; }
        public bool IsInContact { get; }
    }

    /// <summary>
    /// Reports each finger's press, moves and release on the element it is attached to. The
    /// platform's effect feeds the touches in through OnTouchAction; with Capture a finger keeps
    /// reporting to this element after leaving it.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public event EventHandler<TouchActionEventArgs> TouchAction;

        public bool Capture { get; set; }

        public void OnTouchAction(Element element, TouchActionEventArgs args) => TouchAction?.Invoke(element, args);
    }
}
