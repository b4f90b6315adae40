// Stand-in for Xamarin.Forms.Core controls (Label/Span/FormattedString, Button, ImageButton, Image/ImageSource, InputView/Entry/Editor, Switch).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), null);
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label), null,
            propertyChanged: (b, o, n) => ((Element)b).Swap((Element)o, (Element)n));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), -1d,
            defaultValueCreator: b => Device.GetNamedSize(NamedSize.Default, typeof(Label)));
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label), FontAttributes.None);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Label), null);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Create(nameof(TextDecorations), typeof(TextDecorations), typeof(Label), TextDecorations.None);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label), default(Thickness));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal override IEnumerable<Element> OtherChildren => base.OtherChildren.Concat(One(FormattedText));
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        private readonly OwnedCollection<Span> _spans;

        public FormattedString()
        {
            _spans = new OwnedCollection<Span>(OnChildAdded, OnChildRemoved);
        }

        public IList<Span> Spans => _spans;
        internal override IEnumerable<Element> OtherChildren => _spans;

        public override string ToString() => string.Concat(_spans.Select(s => s.Text));
    }

    [ContentProperty("Text")]
    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span), "");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Span), Color.Default);
        public static readonly BindableProperty ForegroundColorProperty = TextColorProperty;
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Span), -1d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Span), FontAttributes.None);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color ForegroundColor { get => (Color)GetValue(ForegroundColorProperty); set => SetValue(ForegroundColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    }

    /// <summary>Command plumbing shared by Button and ImageButton: IsEnabled follows Command.CanExecute.</summary>
    internal sealed class CommandState
    {
        private readonly VisualElement _owner;
        private ICommand _command;

        public CommandState(VisualElement owner)
        {
            _owner = owner;
        }

        public static BindableProperty CommandProperty(Type owner) => BindableProperty.Create("Command", typeof(ICommand), owner, null,
            propertyChanged: (b, o, n) => ((IHasCommand)b).State.Swap((ICommand)o, (ICommand)n));

        public static BindableProperty ParameterProperty(Type owner) => BindableProperty.Create("CommandParameter", typeof(object), owner, null,
            propertyChanged: (b, o, n) => ((VisualElement)b).RefreshIsEnabled());

        public bool CanExecute(object parameter) => _command == null || _command.CanExecute(parameter);

        public void Swap(ICommand old, ICommand value)
        {
            if (old != null)
            {
                old.CanExecuteChanged -= OnChanged;
            }
            _command = value;
            if (value != null)
            {
                value.CanExecuteChanged += OnChanged;
            }
            _owner.RefreshIsEnabled();
        }

        /// <summary>A tap: runs the command when it can execute, then raises the Clicked event.</summary>
        public void Click(object parameter, EventHandler clicked)
        {
            if (!_owner.IsEnabled)
            {
                return;
            }
            if (_command != null && _command.CanExecute(parameter))
            {
                _command.Execute(parameter);
            }
            clicked?.Invoke(_owner, EventArgs.Empty);
        }

        private void OnChanged(object sender, EventArgs e) => _owner.RefreshIsEnabled();
    }

    internal interface IHasCommand
    {
        CommandState State { get; }
    }

    public class Button : View, IHasCommand
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Button), -1d,
            defaultValueCreator: b => Device.GetNamedSize(NamedSize.Default, typeof(Button)));
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Button), FontAttributes.None);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button), default(Thickness));
        public static readonly BindableProperty CommandProperty = CommandState.CommandProperty(typeof(Button));
        public static readonly BindableProperty CommandParameterProperty = CommandState.ParameterProperty(typeof(Button));
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(Button), null);
        public static readonly BindableProperty ImageProperty = ImageSourceProperty;

        public Button()
        {
            State = new CommandState(this);
        }

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        [Obsolete("Use ImageSource")]
        public FileImageSource Image { get => GetValue(ImageProperty) as FileImageSource; set => SetValue(ImageProperty, value); }
        CommandState IHasCommand.State => State;
        protected override bool IsEnabledCore => State.CanExecute(CommandParameter);
        private CommandState State { get; }

        /// <summary>For the host: a tap on the button (runs Command and raises Clicked when enabled).</summary>
        public void SendClicked() => State.Click(CommandParameter, Clicked);
    }

    public class ImageButton : View, IHasCommand
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton), null);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(ImageButton), Aspect.AspectFit);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ImageButton), Color.Default);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ImageButton), default(Thickness));
        public static readonly BindableProperty CommandProperty = CommandState.CommandProperty(typeof(ImageButton));
        public static readonly BindableProperty CommandParameterProperty = CommandState.ParameterProperty(typeof(ImageButton));

        public ImageButton()
        {
            State = new CommandState(this);
        }

        public event EventHandler Clicked;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        CommandState IHasCommand.State => State;
        protected override bool IsEnabledCore => State.CanExecute(CommandParameter);
        private CommandState State { get; }

        /// <summary>For the host: a tap on the image button (runs Command and raises Clicked when enabled).</summary>
        public void SendClicked() => State.Click(CommandParameter, Clicked);
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image), null);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(Image), Aspect.AspectFit);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        internal ImageSource()
        {
        }

        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        /// <summary>The stream is opened when the image is read (StreamImageSource.Stream).</summary>
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = token => Task.Run(stream, token) };

        public static implicit operator ImageSource(string source) => source == null ? null : FromFile(source);
    }

    [TypeConverter(typeof(FileImageSourceConverter))]
    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);

        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }

        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);

        public static implicit operator string(FileImageSource file) => file?.File;

        public override string ToString() => "File: " + File;
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }

        public override string ToString() => "Stream";
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputView), Keyboard.Default);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputView), int.MaxValue);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(InputView), false);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(InputView), -1d,
            defaultValueCreator: b => Device.GetNamedSize(NamedSize.Default, b.GetType()));
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(InputView), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(InputView), TextAlignment.Start);

        internal InputView()
        {
        }

        public event EventHandler Completed;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }

        /// <summary>For the host, the whole of typing into the field: Focused, Text replaced (cut to MaxLength), Unfocused
        /// (the keyboard's Done, as Android does it), Completed. False when the field is read-only or disabled.</summary>
        public bool SendTextInput(string text)
        {
            if (IsReadOnly || !IsEnabled)
            {
                return false;
            }
            Focus();
            text = text ?? "";
            Text = text.Length > MaxLength ? text.Substring(0, MaxLength) : text;
            Unfocus();
            SendCompleted();
            return true;
        }

        /// <summary>For the host: the user pressed the keyboard's return key.</summary>
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry), false);

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
    }

    public class Editor : InputView
    {
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay);
        public static readonly BindableProperty OnColorProperty = BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(Switch), Color.Default);

        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }

        public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }
    }
}
