// Stand-in for Xamarin.Forms.Platform.Android (FormsAppCompatActivity, Forms.Init, ViewRenderer, ExportRenderer): the
// Android side of Xamarin.Forms. "Showing" a page means the console host prints Application.Current.MainPage.
using System;
using System.ComponentModel;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }

        public Type Target { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private bool _resumed;

        // Layout resource ids (Resource.Layout.*) for the tab bar and the toolbar of navigation pages.
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            if (Application.Current == null)
            {
                Application.Current = application;
            }
            application.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_resumed)
            {
                _application?.SendResume();
            }
            _resumed = true;
        }

        protected override void OnPause()
        {
            _application?.SendSleep();
            base.OnPause();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        public void SetElement(TView element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
