/*
 * Defines the application exceptions for block wiring errors. Each takes no arguments and passes a
 * fixed message to ApplicationException.
 */
using System;

namespace Elrivia.Plc
{
    public class UnknownConnectorException : ApplicationException
    {
        public UnknownConnectorException()
            : base ("Unknown connector")
        {
        }
    }

    public class UnknownConnectionPointException : ApplicationException
    {
        public UnknownConnectionPointException()
            : base ("Unknown connection point")
        {
        }
    }

    public class InvalidConnectionPointCountException : ApplicationException
    {
        public InvalidConnectionPointCountException()
            : base("Invalid number of connection points")
        {
        }
    }

    /// <summary>
    /// Thrown by CompositeBlock.Connect when CanConnect refuses the wiring.
    /// </summary>
    public class CannotConnectException : ApplicationException
    {
        public CannotConnectException()
            : base ("Cannot make connection")
        {
        }
    }

    public class InputNotPartOfNetException : ApplicationException
    {
        public InputNotPartOfNetException()
            : base ("Input not part of net")
        {
        }
    }

    public class ConnectionPointInvalidException : ApplicationException
    {
        public ConnectionPointInvalidException()
            : base ("Connection point does not exist")
        {
        }
    }

    /// <summary>
    /// Thrown by CompositeBlock.Disconnect(Net) for a net the block does not hold.
    /// </summary>
    public class NetInvalidException : ApplicationException
    {
        public NetInvalidException()
            : base ("Net does not exist")
        {
        }
    }

    public class IncompatibleTypesException : ApplicationException
    {
        public IncompatibleTypesException()
            : base("Signal types are incompatible")
        {
        }
    }

    public class CannotRemoveConnectionException : ApplicationException
    {
        public CannotRemoveConnectionException()
            : base("Cannot remove the connection from the net")
        {
        }
    }
}
