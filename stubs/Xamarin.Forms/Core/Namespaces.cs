// Stand-in for Xamarin.Forms namespaces the app imports without using a type from them, and QueryPropertyAttribute (Shell query parameters; Shell itself is not used).
using System;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class QueryPropertyAttribute : Attribute
    {
        public QueryPropertyAttribute(string name, string queryId)
        {
            Name = name;
            QueryId = queryId;
        }

        public string Name { get; }

        public string QueryId { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
}

namespace Xamarin.Forms.Shapes
{
}

namespace Xamarin.Forms.StyleSheets
{
}
