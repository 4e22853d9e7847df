using System.Windows;
using System.Windows.Controls;
using Elrivia.Drive.Plc.IO;
using Elrivia.Validation;

namespace Elrivia.Plc
{
    /// <summary>
    /// all type of blocks
    /// </summary>
    public enum BlockType
    {
        /// <summary>
        /// input block
        /// </summary>
        Input,
        /// <summary>
        /// output block
        /// </summary>
        Output,
        /// <summary>
        /// constant value block
        /// </summary>
        Constant,
        /// <summary>
        /// function cited from library
        /// </summary>
        Function,
        /// <summary>
        /// composite block
        /// </summary>
        Composite,
        /// <summary>
        /// link to connection block
        /// </summary>
        LinkTo,
        /// <summary>
        /// link from connection block
        /// </summary>
        LinkFrom
    }


    /// <summary>
    /// finds a block by its id
    /// </summary>
    public delegate SimpleBlock FindSimpleBlockDelegate(int id);


    /// <summary>
    /// sign state of a block
    /// </summary>
    public enum SignState
    {
        /// <summary>
        /// Signed is the first member, so an unset SignState reads as Signed rather than Unsigned.
        /// Code that needs an unsigned start must set it explicitly.
        /// </summary>
        Signed,
        Unsigned
    }
}
