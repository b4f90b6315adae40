/*
 * Renders the shared CustomRadioButton as a native Android RadioButton. OnElementChanged creates
 * the native control once. OnElementPropertyChanged then copies Checked and Text from the Forms
 * element to the native control as they change; no other property is forwarded.
 */
using System.Drawing;
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Questionnaire.Core.Services;
using Questionnaire.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using COLOR = Xamarin.Forms.Color;
using Constants = Questionnaire.Core.Util.Constants;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(Questionnaire.Core.CustomControls.CustomRadioButton), typeof(RadioButtonRenderer2))]
namespace Questionnaire.Droid.Controls
{
    public class RadioButtonRenderer2 : ViewRenderer<Questionnaire.Core.CustomControls.CustomRadioButton, Android.Widget.RadioButton>
    {
        public RadioButtonRenderer2(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Questionnaire.Core.CustomControls.CustomRadioButton> e)
        {
            base.OnElementChanged(e);
            var element = Element;
            // The native control is created only when none exists yet and a new element is
            // attached. Later element swaps reuse it.
            if (Control == null && e.NewElement != null)
            {
                SetNativeControl(new Android.Widget.RadioButton(Context));
            }
        }

        private void ResizeText()
        {
        }

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            base.Draw(canvas);
            ResizeText();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // OnElementChanged does not copy the initial Checked and Text values. The native
            // control shows them only after a change raises one of these property names.
            switch (e.PropertyName)
            {
                case "Checked":
                    Control.Checked = Element.Checked;
                    break;

                case "Text":
                    Control.Text = Element.Text;
                    break;

                case "Element":
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
