/*
 * Declares LanguageXmlManager with no fields, properties or methods, so it carries no state or
 * behaviour.
 */
using System.Resources;
using System.Security.Principal;
using System.Windows;
using DriveSupport;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Microsoft.Win32;

namespace Elrivia.OptiToolsStudio
{
    #region - Tool 1 -
    public class LanguageXmlManager
    {
        #region - Properties -
        #endregion

        #region - Methods -
        #endregion
    }
    #endregion
}
