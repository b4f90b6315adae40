using System;
using Xamarin.Forms;

namespace Questionnaire.Core.TouchTracking
{
    // Attached to the canvas grid (CanvasViewPage.xaml); the platform (here the console host) reports each finger
    // step through SendTouchAction and the page's TouchAction handler turns it into drawing.
    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("Questionnaire.TouchEffect")
        {
        }

        public event EventHandler<TouchActionEventArgs> TouchAction;

        // When true the element keeps receiving a finger's steps after it leaves the element.
        public bool Capture { get; set; }

        public void SendTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
