using System.Windows;
using System.Windows.Controls;
using Elrivia.Collections;
using Elrivia.Validation;

namespace Elrivia.Plc
{
    #region selection manager

    /// <summary>
    /// state of selection manager
    /// </summary>
    public enum SelectionManagerStatus
    {
        /// <summary>
        /// it has only the empty selected item, nothing is selected
        /// </summary>
        Idle,


        /// <summary>
        /// there are one or more items selected
        /// </summary>
        ItemsSelected,


        /// <summary>
        /// a box selection is beginning
        /// </summary>
        BoxSelectionInProgress
    }
    #endregion



    #region move manager

    /// <summary>
    /// state of move manager
    /// </summary>
    public enum MoveManagerStatus
    {
        /// <summary>
        /// nothing new to move
        /// </summary>
        Idle,


        /// <summary>
        /// there are still things to move, no move is in progress currently
        /// </summary>
        MovePending,


        /// <summary>
        /// a move will be made in the next tick
        /// </summary>
        MoveInProgress
    }
    #endregion



    #region connection manager

    /// <summary>
    /// state of connection manager
    /// </summary>
    public enum ConnectionManagerStatus
    {
        /// <summary>
        /// Connection manager is waiting to be chosen from toolbar, or connection is completed
        /// </summary>
        Idle,


        /// <summary>
        /// it is beginning a new connectionthat starts at an input
        /// </summary>
        ConnectingFromInput,


        /// <summary>
        /// it is beginning a new connection that starts at an output
        /// </summary>
        ConnectingFromOutput,


        /// <summary>
        /// it is beginning a new connection that starts at an network
        /// </summary>
        ConnectingFromNet
    }
    #endregion



    #region NetManagerChanged

    /// <summary>
    /// state of net manager
    /// </summary>
    public enum NetManagerStatus
    {
        /// <summary>
        /// nothing new to move
        /// </summary>
        Idle,


        /// <summary>
        /// there are still things to move, no move is in progress currently
        /// </summary>
        MovePending,


        /// <summary>
        /// a move will be made in the next tick
        /// </summary>
        MoveInProgress
    }
    #endregion



    #region simulation

    /// <summary>
    /// state of the simulation
    /// </summary>
    public enum SimulationStatusEnum
    {
        /// <summary>
        /// Running is the first member, so an unset SimulationStatusEnum reads as Running, not
        /// Stopped. A simulation that should start stopped needs that state assigned explicitly.
        /// </summary>
        Running,
        Paused,
        Stopped
    }
    #endregion
}
