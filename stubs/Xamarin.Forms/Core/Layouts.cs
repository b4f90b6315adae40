// Stand-in for Xamarin.Forms.Core layouts (Layout, Layout<T>, Grid and its definitions, StackLayout, ContentView, Frame, ScrollView).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness),
            defaultValueCreator: b => ((Layout)b).CreateDefaultPadding());

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal virtual Thickness CreateDefaultPadding() => default(Thickness);
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        private readonly OwnedCollection<T> _children;

        protected Layout()
        {
            _children = CreateChildren();
        }

        public IList<T> Children => _children;
        public override IReadOnlyList<Element> LogicalChildren => _children;

        internal virtual OwnedCollection<T> CreateChildren() => new OwnedCollection<T>(OnChildAdded, OnChildRemoved);
    }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);

        void Add(View view, int left, int right, int top, int bottom);
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((Grid)b).InheritDefinitions(), defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((Grid)b).InheritDefinitions(), defaultValueCreator: b => new ColumnDefinitionCollection());

        public new IGridList<View> Children => (IGridList<View>)base.Children;
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        internal override OwnedCollection<View> CreateChildren() => new GridChildren(this);

        protected override void OnBindingContextChanged()
        {
            InheritDefinitions();
            base.OnBindingContextChanged();
        }

        private void InheritDefinitions()
        {
            foreach (var definition in RowDefinitions.Cast<BindableObject>().Concat(ColumnDefinitions))
            {
                SetInheritedBindingContext(definition, BindingContext);
            }
        }

        private sealed class GridChildren : OwnedCollection<View>, IGridList<View>
        {
            public GridChildren(Grid grid) : base(grid.OnChildAdded, grid.OnChildRemoved)
            {
            }

            public void Add(View view, int left, int top) => Add(view, left, left + 1, top, top + 1);

            public void Add(View view, int left, int right, int top, int bottom)
            {
                // Any bad bound throws here with the parameter name left. A null view passes this
                // check and then throws NullReferenceException from SetColumn. Xamarin.Forms
                // checks each bound separately, naming left, top, right or bottom in the
                // ArgumentOutOfRangeException, and throws ArgumentNullException for a null view.
                if (left < 0 || top < 0 || left >= right || top >= bottom)
                {
                    throw new ArgumentOutOfRangeException(nameof(left), "Grid cell bounds are invalid");
                }
                SetColumn(view, left);
                SetColumnSpan(view, right - left);
                SetRow(view, top);
                SetRowSpan(view, bottom - top);
                Add(view);
            }
        }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    /// <summary>
    /// This is a plain Collection&lt;T&gt;, so adding or removing a definition, or changing its
    /// Width or Height, raises no notification. In Xamarin.Forms, DefinitionCollection raises
    /// ItemSizeChanged in those cases, which makes the grid lay out again.
    /// </summary>
    public class DefinitionCollection<T> : Collection<T> where T : BindableObject
    {
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => ((Element)b).Swap((Element)o, (Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IReadOnlyList<Element> LogicalChildren => One(Content);
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color OutlineColor { get => (Color)GetValue(OutlineColorProperty); set => SetValue(OutlineColorProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        internal override Thickness CreateDefaultPadding() => new Thickness(20);
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => ((Element)b).Swap((Element)o, (Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IReadOnlyList<Element> LogicalChildren => One(Content);
    }
}
