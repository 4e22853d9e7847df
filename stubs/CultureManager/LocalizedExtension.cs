// Stand-in for the markup extension of the WPF localization library that is not served (see
// CultureManager.cs). {loc:Localized res:Strings.name} gives the value of a static string
// property, as x:Static does, and has CultureManager re-apply it when the UI culture changes.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Localization
{
    [MarkupExtensionReturnType(typeof(object))]
    public class LocalizedExtension : MarkupExtension
    {
        public LocalizedExtension()
        {
        }

        public LocalizedExtension(string member)
        {
            Member = member;
        }

        /// <summary>
        /// The static property as x:Static names it: prefix:Type.Property.
        /// </summary>
        [ConstructorArgument("member")]
        public string Member { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            int dot = Member.LastIndexOf('.');
            var resolver = (IXamlTypeResolver)serviceProvider.GetService(typeof(IXamlTypeResolver));
            Type type = resolver.Resolve(Member.Substring(0, dot));
            PropertyInfo source = type.GetProperty(Member.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
            object value = source.GetValue(null);

            // Inside a template or style there is no element yet: the value is given once.
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (target != null && target.TargetObject is DependencyObject element && target.TargetProperty is DependencyProperty property)
            {
                CultureManager.Register(element, property, source, value);
            }

            return value;
        }
    }
}
