// Stand-in for Xamarin.Forms.Xaml (markup-extension service interfaces, XamlCompilation, XamlFilePath, VisualDiagnostics, Xaml.Internals providers, XamlParseException) as the XAML loader and the pages use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }

        object TargetProperty { get; }
    }

    public interface IReferenceProvider
    {
        object FindByReference(string name);
    }

    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);

        bool TryResolve(string qualifiedTypeName, out Type type);
    }

    public interface IXmlLineInfoProvider
    {
        IXmlLineInfo XmlLineInfo { get; }
    }

    public sealed class XmlLineInfo : IXmlLineInfo
    {
        public XmlLineInfo(int linenumber, int lineposition)
        {
            LineNumber = linenumber;
            LinePosition = lineposition;
        }

        public int LineNumber { get; }

        public int LinePosition { get; }

        public bool HasLineInfo()
        {
            return true;
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message)
            : base(message)
        {
        }

        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(Format(message, xmlInfo), innerException)
        {
            XmlInfo = xmlInfo;
        }

        public IXmlLineInfo XmlInfo { get; }

        private static string Format(string message, IXmlLineInfo info)
        {
            return info != null && info.HasLineInfo() ? $"Position {info.LineNumber}:{info.LinePosition}. {message}" : message;
        }
    }

    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The options argument is dropped, unlike Xamarin.Forms, whose attribute keeps it in a
        /// XamlCompilationOptions property, so nothing here can read back which option a class
        /// asked for.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
        }
    }

    /// <summary>The XAML file a generated class came from (XamlG writes it; nothing reads it at run time).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath)
        {
        }
    }
}

namespace Xamarin.Forms.Xaml.Diagnostics
{
    public static class VisualDiagnostics
    {
        /// <summary>Xamarin.Forms keeps this only for an attached XAML debugger; nothing here reads it.</summary>
        public static void RegisterSourceInfo(object target, Uri uri, int lineNumber, int linePosition)
        {
        }
    }
}

namespace Xamarin.Forms.Xaml.Internals
{
    public class XamlServiceProvider : IServiceProvider
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void Add(Type type, object service)
        {
            _services[type] = service;
        }

        public object GetService(Type serviceType)
        {
            return _services.TryGetValue(serviceType, out var service) ? service : null;
        }
    }

    public class SimpleValueTargetProvider : IProvideValueTarget, IReferenceProvider
    {
        private readonly object[] _objectAndParents;
        private readonly INameScope _scope;

        public SimpleValueTargetProvider(object[] objectAndParents, object targetProperty, INameScope scope)
        {
            if (objectAndParents == null || objectAndParents.Length == 0)
            {
                throw new ArgumentException("at least the target object is needed", nameof(objectAndParents));
            }
            _objectAndParents = objectAndParents;
            TargetProperty = targetProperty;
            _scope = scope;
        }

        public object TargetObject => _objectAndParents[0];

        public object TargetProperty { get; }

        /// <summary>The target followed by its parents, innermost first (StaticResource walks them).</summary>
        internal IEnumerable<object> ParentObjects => _objectAndParents;

        /// <summary>The given scope first, then the name scopes of the parents.</summary>
        public object FindByReference(string name)
        {
            var found = _scope?.FindByName(name);
            if (found != null)
            {
                return found;
            }
            foreach (var bindable in _objectAndParents.OfType<BindableObject>())
            {
                found = NameScope.GetNameScope(bindable)?.FindByName(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class XmlNamespaceResolver : IXmlNamespaceResolver
    {
        private readonly Dictionary<string, string> _namespaces = new Dictionary<string, string>();

        public void Add(string prefix, string ns)
        {
            _namespaces[prefix] = ns;
        }

        public IDictionary<string, string> GetNamespacesInScope(XmlNamespaceScope scope)
        {
            // Returns a copy of every added prefix whatever scope is asked for, unlike
            // Xamarin.Forms, whose resolver throws NotImplementedException here.
            return new Dictionary<string, string>(_namespaces);
        }

        public string LookupNamespace(string prefix)
        {
            // A null prefix is looked up as the empty default prefix in this stub, whereas
            // Xamarin.Forms hands it straight to the dictionary, which throws
            // ArgumentNullException.
            return _namespaces.TryGetValue(prefix ?? "", out var ns) ? ns : null;
        }

        public string LookupPrefix(string namespaceName)
        {
            // Gives the first prefix bound to that namespace, or null when none is, unlike
            // Xamarin.Forms, which throws NotImplementedException.
            return _namespaces.FirstOrDefault(p => p.Value == namespaceName).Key;
        }
    }

    public class XamlTypeResolver : IXamlTypeResolver
    {
        private readonly IXmlNamespaceResolver _namespaceResolver;
        private readonly Assembly _currentAssembly;

        public XamlTypeResolver(IXmlNamespaceResolver namespaceResolver, Assembly currentAssembly)
        {
            _namespaceResolver = namespaceResolver;
            _currentAssembly = currentAssembly;
        }

        public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null)
        {
            if (TryResolve(qualifiedTypeName, out var type))
            {
                return type;
            }
            var lineInfo = (serviceProvider?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo;
            throw new XamlParseException($"Type {qualifiedTypeName} not found", lineInfo);
        }

        /// <summary>"prefix:Name" (or "Name" in the default xmlns); a markup extension's "NameExtension" is found as well.</summary>
        public bool TryResolve(string qualifiedTypeName, out Type type)
        {
            var colon = qualifiedTypeName.IndexOf(':');
            var prefix = colon < 0 ? "" : qualifiedTypeName.Substring(0, colon).Trim();
            var name = qualifiedTypeName.Substring(colon + 1).Trim();
            var ns = _namespaceResolver.LookupNamespace(prefix);
            type = ns == null ? null : XamlLoader.FindType(ns, name, null, _currentAssembly) ?? XamlLoader.FindType(ns, name + "Extension", null, _currentAssembly);
            return type != null;
        }
    }

    public class XmlLineInfoProvider : IXmlLineInfoProvider
    {
        public XmlLineInfoProvider(IXmlLineInfo xmlLineInfo)
        {
            XmlLineInfo = xmlLineInfo;
        }

        public IXmlLineInfo XmlLineInfo { get; }
    }
}
