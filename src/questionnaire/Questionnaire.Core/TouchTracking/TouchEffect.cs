using Xamarin.Forms;

namespace Questionnaire.Core.TouchTracking
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    // Reports the fingers on the element it is attached to; the platform part (here the console host's `draw`) calls
    // OnTouchAction with the element and each step of each finger.
    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("Questionnaire.TouchEffect")
        {
        }

        public event TouchActionEventHandler TouchAction;

        public bool Capture { get; set; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
