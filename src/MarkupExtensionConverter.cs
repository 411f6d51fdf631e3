/*
 * Base for converters that can be used directly as XAML markup extensions; ProvideValue returns
 * the instance itself.
 */
using System;
using System.Windows.Markup;

namespace Jalsalix.Setup
{
    public abstract class MarkupExtensionConverter : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
