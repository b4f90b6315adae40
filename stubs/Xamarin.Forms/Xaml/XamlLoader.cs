// Stand-in for Xamarin.Forms.Xaml (Extensions.LoadFromXaml and its XAML loader): builds the object tree of an embedded .xaml onto the x:Class instance at run time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        /// <summary>Builds the XAML embedded for <paramref name="callingType"/> (the resource whose root x:Class is its full name) onto <paramref name="view"/>.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            // Unlike Xamarin.Forms, which finds the resource through the XamlResourceId attributes
            // the build puts on the assembly, this stub scans every embedded .xaml resource and
            // takes the first whose root x:Class equals the calling type's full name.
            XamlLoader.Load(view, XamlLoader.FindXaml(callingType.Assembly, callingType.FullName, null), callingType.Assembly);
            return view;
        }
    }

    internal sealed class XamlLoader
    {
        internal const string FormsUri = "http://xamarin.com/schemas/2014/forms";
        internal const string XUri = "http://schemas.microsoft.com/winfx/2009/xaml";
        private static readonly XNamespace X = XUri;
        private static readonly Dictionary<Assembly, List<KeyValuePair<string, string>>> _resources = new Dictionary<Assembly, List<KeyValuePair<string, string>>>();
        private static readonly Dictionary<string, XDocument> _documents = new Dictionary<string, XDocument>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        private readonly object _root;
        private readonly Assembly _assembly;
        private readonly Scope _scope;
        private readonly Dictionary<XElement, Created> _created = new Dictionary<XElement, Created>();

        private XamlLoader(object root, Assembly assembly, Scope scope)
        {
            _root = root;
            _assembly = assembly;
            _scope = scope;
        }

        internal static void Load(object root, XDocument document, Assembly assembly)
        {
            var names = (root is BindableObject bindable ? NameScope.GetNameScope(bindable) : null) ?? new NameScope();
            if (root is BindableObject rootBindable)
            {
                NameScope.SetNameScope(rootBindable, names);
            }
            var loader = new XamlLoader(root, assembly, new Scope(names, null));
            loader.RegisterNames(document.Root, root);
            loader.Populate(root, document.Root, new Node(root, null));
        }

        /// <summary>Finds an embedded .xaml by root x:Class, or by file name (ResourceDictionary Source="x.xaml").</summary>
        internal static XDocument FindXaml(Assembly assembly, string xClass, string fileName)
        {
            lock (_resources)
            {
                if (!_resources.TryGetValue(assembly, out var map))
                {
                    map = new List<KeyValuePair<string, string>>();
                    foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (var reader = XmlReader.Create(assembly.GetManifestResourceStream(name)))
                        {
                            reader.MoveToContent();
                            map.Add(new KeyValuePair<string, string>(reader.GetAttribute("Class", XUri), name));
                        }
                    }
                    _resources[assembly] = map;
                }
                // A Source path is not resolved against the folder of the XAML that names it, as
                // Xamarin.Forms does. It is turned into dotted form and matched against any
                // resource name equal to it or ending with it. For example, "Styles/Colors.xaml"
                // becomes "Styles.Colors.xaml".
                var file = fileName?.Replace('\\', '/').TrimStart('/').Replace('/', '.');
                var resource = map.FirstOrDefault(p => xClass != null ? p.Key == xClass
                    : p.Value == file || p.Value.EndsWith("." + file, StringComparison.OrdinalIgnoreCase)).Value;
                if (resource == null)
                {
                    throw new XamlParseException($"No embedded XAML resource for {xClass ?? fileName} in assembly {assembly.GetName().Name}");
                }
                var key = assembly.FullName + "|" + resource;
                if (!_documents.TryGetValue(key, out var document))
                {
                    using (var stream = assembly.GetManifestResourceStream(resource))
                    {
                        document = XDocument.Load(stream, LoadOptions.SetLineInfo);
                    }
                    _documents[key] = document;
                }
                return document;
            }
        }

        /// <summary>A type by xmlns and name: the XF xmlns covers Xamarin.Forms and Xamarin.Forms.Xaml, x: the primitives and x:
        /// extensions, clr-namespace:N;assembly=A the namespace N in any loaded assembly.</summary>
        internal static Type FindType(string xmlns, string name, Type[] typeArguments, Assembly preferred)
        {
            var arity = typeArguments?.Length ?? 0;
            string[] namespaces;
            if (xmlns == FormsUri)
            {
                namespaces = new[] { "Xamarin.Forms", "Xamarin.Forms.Xaml" };
            }
            else if (xmlns == XUri)
            {
                namespaces = new[] { "Xamarin.Forms.Xaml", "System" };
            }
            else if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                namespaces = new[] { xmlns.Substring(14).Split(';')[0].Trim() };
            }
            else
            {
                return null;
            }
            var key = xmlns + "|" + name + "`" + arity;
            Type type;
            lock (_types)
            {
                if (!_types.TryGetValue(key, out type))
                {
                    var assemblies = new[] { preferred, typeof(XamlLoader).Assembly }.Where(a => a != null)
                        .Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct().ToList();
                    var fullNames = namespaces.Select(n => n + "." + name + (arity > 0 ? "`" + arity : "")).ToList();
                    type = fullNames.SelectMany(f => assemblies.Select(a => a.GetType(f))).FirstOrDefault(t => t != null && (t.IsPublic || t.IsNestedPublic));
                    _types[key] = type;
                }
            }
            return type != null && arity > 0 ? type.MakeGenericType(typeArguments) : type;
        }

        // ---- elements ----

        /// <summary>Like Xamarin.Forms, every x:Name of a scope is created and registered before any property is set,
        /// so {x:Reference} may name an element further down.</summary>
        private void RegisterNames(XElement scopeRoot, object rootInstance)
        {
            foreach (var element in ScopeElements(scopeRoot).Where(e => e.Attribute(X + "Name") != null && !IsDataTemplate(e)))
            {
                object instance = rootInstance;
                if (element != scopeRoot || rootInstance == null)
                {
                    var created = Instantiate(element, null);
                    _created[element] = created;
                    instance = created.Instance;
                }
                RegisterName(element, instance);
            }
        }

        private static IEnumerable<XElement> ScopeElements(XElement element)
        {
            return IsDataTemplate(element) ? new[] { element } : new[] { element }.Concat(element.Elements().SelectMany(ScopeElements));
        }

        private object CreateValue(XElement element, Node parent)
        {
            if (!_created.TryGetValue(element, out var created))
            {
                created = Instantiate(element, parent);
            }
            if (!created.Done)
            {
                Populate(created.Instance, element, new Node(created.Instance, parent), created.Consumed);
            }
            return created.Instance;
        }

        private Created Instantiate(XElement element, Node parent)
        {
            var type = ResolveType(element.Name, element, (string)element.Attribute(X + "TypeArguments"));
            var created = new Created();
            var text = element.HasElements ? null : string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value));
            if (type == typeof(DataTemplate))
            {
                created.Instance = CreateTemplate(element, parent);
                created.Done = true;
            }
            else if (element.Element(X + "Arguments") != null || element.Attribute(X + "FactoryMethod") != null)
            {
                created.Instance = CreateFromArguments(type, element, parent);
            }
            else if (type == typeof(string) || (!string.IsNullOrWhiteSpace(text) && ContentPropertyName(type) == null))
            {
                created.Instance = type == typeof(string) ? text ?? "" : ConvertValue(text.Trim(), type, null, null, element, parent);
                created.Done = true;
            }
            else
            {
                created.Instance = CreateInstance(type, element, parent, created.Consumed);
            }
            return created;
        }

        private void Populate(object target, XElement element, Node node, HashSet<XName> consumed = null)
        {
            var children = element.Elements().Where(e => e.Name != X + "Arguments").ToList();
            var resources = children.Where(e => IsPropertyElement(e) && e.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)).ToList();
            foreach (var child in resources)
            {
                ApplyPropertyElement(target, child, node);
            }
            var attributes = element.Attributes()
                .Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X && (consumed == null || !consumed.Contains(a.Name)))
                .OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1);
            foreach (var attribute in attributes)
            {
                ApplyAttribute(target, element, attribute, node);
            }
            foreach (var child in children.Except(resources))
            {
                if (IsPropertyElement(child))
                {
                    ApplyPropertyElement(target, child, node);
                }
                else
                {
                    AddContent(target, child, CreateValue(child, node), node);
                }
            }
            var text = children.Count == 0 ? string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim() : "";
            if (text.Length > 0 && ContentPropertyName(target.GetType()) is string contentProperty)
            {
                SetMember(target, contentProperty, text, element, node);
            }
        }

        private DataTemplate CreateTemplate(XElement element, Node parent)
        {
            var content = element.Elements().FirstOrDefault(e => !IsPropertyElement(e));
            var outer = _scope;
            DataTemplate template = null;
            template = new DataTemplate(() =>
            {
                if (content == null)
                {
                    return null;
                }
                var names = new NameScope();
                var loader = new XamlLoader(_root, _assembly, new Scope(names, outer));
                loader.RegisterNames(content, null);
                var value = loader.CreateValue(content, new Node(template, parent));
                if (value is BindableObject bindable)
                {
                    NameScope.SetNameScope(bindable, names);
                }
                return value;
            });
            var node = new Node(template, parent);
            RegisterName(element, template);
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
            {
                ApplyAttribute(template, element, attribute, node);
            }
            return template;
        }

        private object CreateInstance(Type type, XElement element, Node parent, HashSet<XName> consumed)
        {
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            // No default constructor (e.g. Style(Type targetType)): feed constructor parameters from same-named attributes.
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                // Xamarin.Forms fills constructor parameters from the names in their [Parameter]
                // attributes. This stub instead matches each parameter's own name against
                // unprefixed attributes, ignoring case, and uses the constructor with the most
                // parameters that all find a match.
                var attributes = parameters.Select(p => element.Attributes().FirstOrDefault(a =>
                    a.Name.Namespace == XNamespace.None && string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (attributes.Any(a => a == null))
                {
                    continue;
                }
                var node = new Node(null, parent);
                var values = parameters.Select((p, i) => ConvertValue(ParseValue(attributes[i].Value, element, node, null), p.ParameterType, null, null, element, node)).ToArray();
                attributes.ForEach(a => consumed.Add(a.Name));
                return constructor.Invoke(values);
            }
            throw new XamlParseException($"No default constructor or matching attributes to create {type.FullName}", element);
        }

        private object CreateFromArguments(Type type, XElement element, Node parent)
        {
            var arguments = (element.Element(X + "Arguments")?.Elements() ?? Enumerable.Empty<XElement>()).Select(e => CreateValue(e, parent)).ToArray();
            var factory = (string)element.Attribute(X + "FactoryMethod");
            var candidates = factory != null
                ? type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == factory).Cast<MethodBase>()
                : type.GetConstructors();
            foreach (var method in candidates)
            {
                var parameters = method.GetParameters();
                if (parameters.Length != arguments.Length
                    || parameters.Where((p, i) => arguments[i] != null && !p.ParameterType.IsInstanceOfType(arguments[i])).Any())
                {
                    continue;
                }
                return method is ConstructorInfo constructor ? constructor.Invoke(arguments) : method.Invoke(null, arguments);
            }
            throw new XamlParseException($"No {factory ?? "constructor"} of {type.FullName} takes these x:Arguments", element);
        }

        private void RegisterName(XElement element, object value)
        {
            var name = (string)element.Attribute(X + "Name");
            if (name == null)
            {
                return;
            }
            _scope.Names.RegisterName(name, value);
            if (value is Element named && named.StyleId == null)
            {
                named.StyleId = name;
            }
        }

        // ---- attributes and property elements ----

        private void ApplyAttribute(object target, XElement element, XAttribute attribute, Node node)
        {
            var name = attribute.Name.LocalName;
            Action apply = () =>
            {
                var dot = name.IndexOf('.');
                if (dot > 0)
                {
                    var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                    var owner = ResolveType(ns + name.Substring(0, dot), element, null);
                    var property = FindBindableProperty(owner, name.Substring(dot + 1));
                    if (property == null || !(target is BindableObject bindable))
                    {
                        throw new XamlParseException($"No attached property {name} found for {target.GetType().Name}", attribute);
                    }
                    var value = ParseValue(attribute.Value, element, node, property);
                    SetBindable(bindable, property, value, null, element, node);
                    return;
                }
                if (target is ResourceDictionary dictionary && name == "Source")
                {
                    dictionary.Source = new Uri(attribute.Value, UriKind.RelativeOrAbsolute);
                    Load(dictionary, FindXaml(_assembly, null, attribute.Value), _assembly);
                    return;
                }
                var evt = target.GetType().GetEvent(name);
                if (evt != null && FindBindableProperty(target.GetType(), name) == null && FindProperty(target.GetType(), name) == null)
                {
                    ConnectEvent(target, evt, attribute);
                    return;
                }
                SetMember(target, name, ParseValue(attribute.Value, element, node, (object)FindBindableProperty(target.GetType(), name) ?? FindProperty(target.GetType(), name)), element, node);
            };
            Run(apply, attribute);
        }

        private void ApplyPropertyElement(object target, XElement propertyElement, Node node)
        {
            var name = propertyElement.Name.LocalName.Substring(propertyElement.Name.LocalName.LastIndexOf('.') + 1);
            var items = propertyElement.Elements().ToList();
            if (items.Count == 0)
            {
                var text = propertyElement.Value.Trim();
                if (text.Length > 0)
                {
                    Run(() => SetMember(target, name, text, propertyElement, node), propertyElement);
                }
                return;
            }
            foreach (var item in items)
            {
                var value = CreateValue(item, node);
                Run(() => SetOrAdd(target, name, value, item, node), item);
            }
        }

        private void AddContent(object target, XElement child, object value, Node node)
        {
            var contentProperty = ContentPropertyName(target.GetType());
            Run(() =>
            {
                if (contentProperty != null)
                {
                    SetOrAdd(target, contentProperty, value, child, node);
                }
                else if (target is ResourceDictionary dictionary)
                {
                    AddToDictionary(dictionary, value, child);
                }
                else
                {
                    AddToCollection(target, value, child);
                }
            }, child);
        }

        /// <summary>Sets the property when the value fits it, otherwise adds the value to the collection the property holds.</summary>
        private void SetOrAdd(object target, string name, object value, XElement child, Node node)
        {
            var bindableProperty = FindBindableProperty(target.GetType(), name);
            var property = FindProperty(target.GetType(), name);
            var propertyType = property?.PropertyType ?? bindableProperty?.ReturnType;
            if (propertyType == null)
            {
                throw new XamlParseException($"No property {name} found on {target.GetType().Name}", child);
            }
            var writable = property?.SetMethod?.IsPublic == true || (bindableProperty != null && !bindableProperty.IsReadOnly && target is BindableObject);
            if (writable && (value == null || propertyType.IsInstanceOfType(value) || (value is BindingBase && bindableProperty != null)
                || (value is string && !typeof(IEnumerable).IsAssignableFrom(propertyType))))
            {
                SetMember(target, name, value, child, node);
                return;
            }
            var current = property != null ? property.GetValue(target) : ((BindableObject)target).GetValue(bindableProperty);
            if (current == null && writable && propertyType.GetConstructor(Type.EmptyTypes) != null && !propertyType.IsAbstract)
            {
                current = Activator.CreateInstance(propertyType);
                SetMember(target, name, current, child, node);
            }
            if (current is ResourceDictionary dictionary)
            {
                AddToDictionary(dictionary, value, child);
            }
            else if (current != null)
            {
                AddToCollection(current, value, child);
            }
            else
            {
                throw new XamlParseException($"Cannot assign a {value.GetType().Name} to {name}", child);
            }
        }

        private static void AddToDictionary(ResourceDictionary dictionary, object value, XElement child)
        {
            var key = (string)child.Attribute(X + "Key");
            if (key != null)
            {
                dictionary.Add(key, value);
            }
            else if (value is Style style)
            {
                dictionary.Add(style);
            }
            else if (value is ResourceDictionary merged)
            {
                dictionary.MergedDictionaries.Add(merged);
            }
            else
            {
                throw new XamlParseException("Resources in ResourceDictionary require a x:Key attribute", child);
            }
        }

        private static void AddToCollection(object collection, object value, XElement child)
        {
            if (collection is IList list)
            {
                list.Add(value);
                return;
            }
            var add = collection.GetType().GetMethods().Concat(collection.GetType().GetInterfaces().SelectMany(i => i.GetMethods()))
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
            if (add == null)
            {
                throw new XamlParseException($"Cannot add a {value?.GetType().Name} to {collection.GetType().Name}", child);
            }
            add.Invoke(collection, new[] { value });
        }

        private void SetMember(object target, string name, object value, XElement element, Node node)
        {
            var bindableProperty = FindBindableProperty(target.GetType(), name);
            var property = FindProperty(target.GetType(), name);
            if (bindableProperty != null && target is BindableObject bindable)
            {
                SetBindable(bindable, bindableProperty, value, property, element, node);
                return;
            }
            if (property == null || property.SetMethod?.IsPublic != true)
            {
                throw new XamlParseException($"No property, bindable property, or event found for '{name}' on {target.GetType().Name}", element);
            }
            var type = property.PropertyType;
            if (target is Setter setter && name == nameof(Setter.Value) && setter.Property != null && !(value is BindingBase))
            {
                type = setter.Property.ReturnType;
            }
            if (value is BindingBase && !type.IsInstanceOfType(value))
            {
                throw new XamlParseException($"Cannot assign a binding to {name}: it is not a bindable property", element);
            }
            property.SetValue(target, ConvertValue(value, type, property, target, element, node));
        }

        private void SetBindable(BindableObject target, BindableProperty property, object value, MemberInfo member, XElement element, Node node)
        {
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(property.ReturnType))
            {
                target.SetBinding(property, binding);
            }
            else
            {
                target.SetValue(property, ConvertValue(value, property.ReturnType, member ?? FindProperty(target.GetType(), property.PropertyName), target, element, node));
            }
        }

        private void ConnectEvent(object target, EventInfo evt, XAttribute attribute)
        {
            for (var type = _root.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == attribute.Value && m.GetParameters().Length == 2);
                var handler = method == null ? null : Delegate.CreateDelegate(evt.EventHandlerType, _root, method, false);
                if (handler != null)
                {
                    evt.AddEventHandler(target, handler);
                    return;
                }
            }
            throw new XamlParseException($"No method {attribute.Value} with a {evt.EventHandlerType.Name} signature on {_root.GetType().Name}", attribute);
        }

        /// <summary>Runs a step, reporting failures with the XAML line.</summary>
        private void Run(Action action, IXmlLineInfo where)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                if (inner is XamlParseException)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
                }
                throw new XamlParseException(inner.Message, where, inner);
            }
        }

        // ---- values ----

        private object ConvertValue(object value, Type type, MemberInfo member, object target, XElement element, Node node)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string text)
            {
                if (underlying == typeof(Type))
                {
                    return ResolveTypeName(text, element);
                }
                if (underlying == typeof(BindableProperty))
                {
                    return ResolveBindableProperty(text, element, node);
                }
                // Here any double member accepts a NamedSize name such as "Large", unless the text
                // also parses as a number. In Xamarin.Forms only members that carry a
                // FontSizeConverter accept these names. The size comes from Device.GetNamedSize,
                // with Label as the type when there is no target.
                if (underlying == typeof(double) && Enum.TryParse<NamedSize>(text.Trim(), true, out var namedSize)
                    && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    return Device.GetNamedSize(namedSize, target?.GetType() ?? typeof(Label));
                }
            }
            if (TypeConversion.TryConvert(value, type, member, out var converted))
            {
                return converted;
            }
            // Xamarin.Forms has no such fallback; it relies on the type's converter. Here, when
            // conversion fails, text that names a public static field or property of the target
            // type, matched without regard to case, gives that member's value.
            if (value is string name)
            {
                var field = underlying.GetField(name.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (field != null && underlying.IsAssignableFrom(field.FieldType))
                {
                    return field.GetValue(null);
                }
                var property = underlying.GetProperty(name.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (property != null && underlying.IsAssignableFrom(property.PropertyType))
                {
                    return property.GetValue(null);
                }
            }
            throw new XamlParseException($"Cannot convert \"{value}\" into {type.FullName}", element);
        }

        /// <summary>Text as is, "{}..." as literal text, "{Ext ...}" through the markup extension.</summary>
        private object ParseValue(string text, XElement element, Node node, object targetProperty)
        {
            if (text.StartsWith("{}", StringComparison.Ordinal))
            {
                return text.Substring(2);
            }
            if (!text.StartsWith("{", StringComparison.Ordinal))
            {
                return text;
            }
            var position = 0;
            return ParseMarkup(text, ref position, element, node, targetProperty);
        }

        private object ParseMarkup(string text, ref int position, XElement element, Node node, object targetProperty)
        {
            position++;
            var typeName = ReadToken(text, ref position, " ,}").Trim();
            var type = ResolveTypeName(typeName, element, true);
            var extension = Activator.CreateInstance(type);
            var extensionNode = new Node(extension, node);
            while (position < text.Length && text[position] != '}')
            {
                if (text[position] == ',' || char.IsWhiteSpace(text[position]))
                {
                    position++;
                    continue;
                }
                var start = position;
                var token = ReadToken(text, ref position, "=,}").Trim();
                string propertyName;
                object value;
                if (position < text.Length && text[position] == '=')
                {
                    propertyName = token;
                    position++;
                    value = ReadMarkupValue(text, ref position, element, extensionNode, FindProperty(type, propertyName));
                }
                else
                {
                    propertyName = ContentPropertyName(type) ?? throw new XamlParseException($"{type.Name} takes no positional argument", element);
                    position = start;
                    value = ReadMarkupValue(text, ref position, element, extensionNode, FindProperty(type, propertyName));
                }
                SetMember(extension, propertyName, value, element, extensionNode);
            }
            position++;
            var provider = new XamlServiceProvider();
            var parents = node.Objects().ToArray();
            provider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(parents.Length > 0 ? parents : new object[] { null }, targetProperty, null));
            provider.Add(typeof(IReferenceProvider), _scope);
            var namespaces = new XmlNamespaceResolver();
            foreach (var declaration in element.AncestorsAndSelf().Reverse().SelectMany(e => e.Attributes()).Where(a => a.IsNamespaceDeclaration))
            {
                namespaces.Add(declaration.Name.Namespace == XNamespace.None ? "" : declaration.Name.LocalName, declaration.Value);
            }
            provider.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(namespaces, _assembly));
            provider.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(((IXmlLineInfo)element).LineNumber, ((IXmlLineInfo)element).LinePosition)));
            return ((IMarkupExtension)extension).ProvideValue(provider);
        }

        private object ReadMarkupValue(string text, ref int position, XElement element, Node node, object targetProperty)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
            if (position < text.Length && text[position] == '{')
            {
                return ParseMarkup(text, ref position, element, node, targetProperty);
            }
            if (position < text.Length && (text[position] == '\'' || text[position] == '"'))
            {
                var quote = text[position++];
                var sb = new StringBuilder();
                while (position < text.Length && text[position] != quote)
                {
                    if (text[position] == '\\' && position + 1 < text.Length)
                    {
                        position++;
                    }
                    sb.Append(text[position++]);
                }
                position++;
                return sb.ToString();
            }
            return ReadToken(text, ref position, ",}").Trim();
        }

        private static string ReadToken(string text, ref int position, string stops)
        {
            var start = position;
            while (position < text.Length && stops.IndexOf(text[position]) < 0)
            {
                position++;
            }
            return text.Substring(start, position - start);
        }

        // ---- types and members ----

        private Type ResolveType(XName name, XElement context, string typeArguments)
        {
            var arguments = string.IsNullOrEmpty(typeArguments) ? null
                : typeArguments.Split(',').Select(a => ResolveTypeName(a.Trim(), context)).ToArray();
            var type = FindType(name.NamespaceName, name.LocalName, arguments, _assembly);
            // Xamarin.Forms looks up only the name itself and the name with "Extension" appended.
            // This stub also retries a name ending in "s" with its trailing s characters removed
            // and "Collection" appended.
            if (type == null && name.LocalName.EndsWith("s", StringComparison.Ordinal))
            {
                // <ColumnDefinitions> as a value: the ColumnDefinitionCollection.
                type = FindType(name.NamespaceName, name.LocalName.TrimEnd('s') + "Collection", arguments, _assembly);
            }
            return type ?? throw new XamlParseException($"Type {name.LocalName} not found in xmlns {name.NamespaceName}", context);
        }

        private Type ResolveTypeName(string qualifiedName, XElement context, bool markupExtension = false)
        {
            var colon = qualifiedName.IndexOf(':');
            var prefix = colon < 0 ? null : qualifiedName.Substring(0, colon);
            var ns = prefix == null ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(prefix);
            if (ns == null)
            {
                throw new XamlParseException($"Undeclared xmlns prefix '{prefix}'", context);
            }
            var name = qualifiedName.Substring(colon + 1);
            if (markupExtension)
            {
                var extension = FindType(ns.NamespaceName, name + "Extension", null, _assembly);
                if (extension != null)
                {
                    return extension;
                }
            }
            return ResolveType(ns + name, context, null);
        }

        /// <summary>Setter.Property: "Name" on the Style's TargetType, or "prefix:Owner.Name" for an attached property.</summary>
        private BindableProperty ResolveBindableProperty(string text, XElement element, Node node)
        {
            var dot = text.LastIndexOf('.');
            Type owner;
            if (dot > 0)
            {
                owner = ResolveTypeName(text.Substring(0, dot), element);
            }
            else
            {
                owner = node.Objects().OfType<Style>().FirstOrDefault()?.TargetType
                    ?? throw new XamlParseException($"Cannot resolve property {text}: no TargetType", element);
            }
            return FindBindableProperty(owner, text.Substring(dot + 1))
                ?? throw new XamlParseException($"No bindable property {text} on {owner.Name}", element);
        }

        private static BindableProperty FindBindableProperty(Type type, string name)
        {
            var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null) as BindableProperty;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        private static string ContentPropertyName(Type type)
        {
            return type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
        }

        private static bool IsDataTemplate(XElement element)
        {
            return element.Name == XName.Get("DataTemplate", FormsUri);
        }

        private static bool IsPropertyElement(XElement element)
        {
            return element.Name.Namespace != X && element.Name.LocalName.Contains('.');
        }

        // ---- helpers ----

        /// <summary>An object being built and the one it sits in: the parents a StaticResource lookup walks.</summary>
        private sealed class Node
        {
            public Node(object value, Node parent)
            {
                Value = value;
                Parent = parent;
            }

            public object Value { get; }

            public Node Parent { get; }

            public IEnumerable<object> Objects()
            {
                for (var node = this; node != null; node = node.Parent)
                {
                    if (node.Value != null)
                    {
                        yield return node.Value;
                    }
                }
            }
        }

        /// <summary>The x:Name scope of one load (the page, or one DataTemplate instance) and the scopes around it.</summary>
        private sealed class Scope : IReferenceProvider
        {
            public Scope(INameScope names, Scope outer)
            {
                Names = names;
                Outer = outer;
            }

            public INameScope Names { get; }

            public Scope Outer { get; }

            public object FindByReference(string name)
            {
                for (var scope = this; scope != null; scope = scope.Outer)
                {
                    var found = scope.Names.FindByName(name);
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
        }

        private sealed class Created
        {
            public object Instance;
            public bool Done;
            public readonly HashSet<XName> Consumed = new HashSet<XName>();
        }
    }
}
