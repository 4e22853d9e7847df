using System;
using System.Globalization;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// A delegate type for hooking up our event handler to the ResourceWrapper class.
    /// </summary>
    public delegate object GetResourceHandler(
        String resxName,
        string key,
        CultureInfo culture);
}
