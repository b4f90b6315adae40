/*
 * Code-behind for a StackLayout-based control that exposes two one-way bindable properties,
 * ParentList (an ExtendedListView) and SourceCommand (an ICommand), for a containing page to set
 * through bindings, and loads its XAML-defined layout when constructed.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;
using Questionnaire.Core.CustomControls;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionIcons : StackLayout
    {
        /// <summary>
        /// Registered with one-way binding, so values flow from the binding source into this
        /// control; any change calls ParentListPropertyChanged with the old and new values.
        /// </summary>
        public static readonly BindableProperty ParentListProperty =
            BindableProperty.Create(
              propertyName: "ParentList",
              returnType: typeof(ExtendedListView),
              declaringType: typeof(QuestionIcons),
              defaultValue: ParentListProperty,
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: ParentListPropertyChanged);

        private static void ParentListPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        /// <summary>
        /// Reads and writes go through the bindable property store, so bindings and direct
        /// assignment share one value.
        /// </summary>
        public ExtendedListView ParentList
        {
            get { return (ExtendedListView)GetValue(ParentListProperty); }
            set { SetValue(ParentListProperty, value); }
        }

        //SourceCommand is type of ICommand
        public static readonly BindableProperty SourceCommandProperty =
                BindableProperty.Create(propertyName: nameof(SourceCommand),
                    returnType: typeof(ICommand),
                    declaringType: typeof(QuestionIcons),
                    defaultValue: null,
                    defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Defaults to null until a binding or caller supplies a command, so readers must handle
        /// null.
        /// </summary>
        public ICommand SourceCommand
        {
            get { return (ICommand)GetValue(SourceCommandProperty); }
            set { SetValue(SourceCommandProperty, value); }
        }

        public QuestionIcons()
        {
            // Loads the children declared in XAML; it must run before any code touches elements
            // defined in the markup.
            InitializeComponent();

            Button btn = new Button();
            btn.Clicked += Btn_Clicked;
        }

        private void Btn_Clicked(object sender, EventArgs e)
        {
            
        }
    }
}
