// Stand-in for Xamarin.Forms.Xaml markup extensions ({Binding}, {StaticResource}, {x:Reference}, {x:Static}, {x:Type}, {RelativeSource}) used by the XAML files and the XamlC-style app code.
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Xaml.Internals;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Imitates the Xamarin.Forms XAML markup extensions. Each one reads its own properties and,
    /// through the service provider, the value target, type resolver or name references it needs.
    /// It then returns a binding, resource, referenced object, static value, type or relative
    /// source, and throws XamlParseException with line info when a key, name or member cannot be
    /// resolved.
    /// </summary>
    [ContentProperty(nameof(Path))]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;

        public BindingMode Mode { get; set; } = BindingMode.Default;

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public string StringFormat { get; set; }

        public object Source { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }

    [ContentProperty(nameof(Key))]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        /// <summary>Looks in the resources of the target and its parents (innermost first), then in Application.Current.Resources.</summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
            {
                throw new XamlParseException("you must specify a key in {StaticResource}", LineInfo(serviceProvider));
            }
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            var parents = (target as SimpleValueTargetProvider)?.ParentObjects ?? (target != null ? new[] { target.TargetObject } : new object[0]);
            foreach (var parent in parents)
            {
                if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(Key, out var value))
                {
                    return value;
                }
                if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(Key, out value))
                {
                    return value;
                }
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(Key, out var applicationValue))
            {
                return applicationValue;
            }
            throw new XamlParseException($"StaticResource not found for key {Key}", LineInfo(serviceProvider));
        }

        internal static System.Xml.IXmlLineInfo LineInfo(IServiceProvider serviceProvider)
        {
            return (serviceProvider?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo;
        }
    }

    [ContentProperty(nameof(Name))]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }
            var provider = serviceProvider.GetService(typeof(IReferenceProvider)) as IReferenceProvider
                ?? serviceProvider.GetService(typeof(IProvideValueTarget)) as IReferenceProvider;
            var value = provider?.FindByReference(Name);
            if (value == null)
            {
                throw new XamlParseException($"Can not find the object referenced by `{Name}`", StaticResourceExtension.LineInfo(serviceProvider));
            }
            return value;
        }
    }

    /// <summary>{x:Static Type.Member}: a static field, property, constant or enum value.</summary>
    [ContentProperty(nameof(Member))]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var dot = Member?.LastIndexOf('.') ?? -1;
            var resolver = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver;
            // Here a missing service provider or type resolver gives a XamlParseException, where
            // Xamarin.Forms throws ArgumentNullException and ArgumentException for those cases.
            if (dot < 0 || resolver == null)
            {
                throw new XamlParseException($"Syntax for x:Static is [Member=][prefix:]typeName.staticMemberName ({Member})", StaticResourceExtension.LineInfo(serviceProvider));
            }
            var type = resolver.Resolve(Member.Substring(0, dot), serviceProvider);
            var name = Member.Substring(dot + 1);
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field != null)
            {
                return field.GetValue(null);
            }
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (property != null)
            {
                return property.GetValue(null);
            }
            throw new XamlParseException($"No static member found for {Member}", StaticResourceExtension.LineInfo(serviceProvider));
        }
    }

    [ContentProperty(nameof(TypeName))]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider)
        {
            var resolver = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver;
            if (resolver == null || string.IsNullOrEmpty(TypeName))
            {
                throw new XamlParseException("x:Type needs a TypeName and a type resolver", StaticResourceExtension.LineInfo(serviceProvider));
            }
            return resolver.Resolve(TypeName, serviceProvider);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }

    /// <summary>{RelativeSource Self} or {RelativeSource AncestorType={x:Type T}}: a view type finds the ancestor element,
    /// any other type the first ancestor whose BindingContext is a T.</summary>
    [ContentProperty(nameof(Mode))]
    public sealed class RelativeSourceExtension : IMarkupExtension<RelativeBindingSource>
    {
        private RelativeBindingSourceMode? _mode;

        public RelativeBindingSourceMode Mode
        {
            get => _mode ?? RelativeBindingSourceMode.FindAncestor;
            set => _mode = value;
        }

        public int AncestorLevel { get; set; } = 1;

        public Type AncestorType { get; set; }

        public RelativeBindingSource ProvideValue(IServiceProvider serviceProvider)
        {
            if (_mode == null && AncestorType != null)
            {
                var mode = typeof(Element).IsAssignableFrom(AncestorType)
                    ? RelativeBindingSourceMode.FindAncestor
                    : RelativeBindingSourceMode.FindAncestorBindingContext;
                return new RelativeBindingSource(mode, AncestorType, AncestorLevel);
            }
            switch (Mode)
            {
                case RelativeBindingSourceMode.Self:
                    return RelativeBindingSource.Self;
                case RelativeBindingSourceMode.TemplatedParent:
                    return RelativeBindingSource.TemplatedParent;
                default:
                    return new RelativeBindingSource(Mode, AncestorType, AncestorLevel);
            }
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
