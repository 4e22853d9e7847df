/*
 * Answers without touching any hardware: CheckPCReaderAndDriver always reports true and ReaderName
 * is always null.
 */
using System.Windows;

namespace Elrivia.OptiToolsStudio
{
    internal class USBNFCCtrl
    {
         #region - Properties -

        internal bool CheckPCReaderAndDriver()
        {
            return true;
        }

        internal string ReaderName
        {
            get
            {
                return null;
            }
        }
#endregion
     }
}
