namespace Elrivia.Plc
{
    /// <summary>
    /// Gives signal definions for composite block explorer
    /// </summary>
    public delegate string FindSourceDescriptionDelegate(SignalDirection direction, SignalType type, string source);

    /// <summary>
    /// Indicates either it is from sheet or main diagram
    /// </summary>
    public enum DiagramType
    {
        /// <summary>
        /// indicates it is from root, main sheet. This type of diagram 
        /// can not be modified by users
        /// </summary>
        Main,
        /// <summary>
        /// indicates it is from user created sheet. This type of diagram can 
        /// be modified by users, but can not be signed, according to IEC 61131-7, Ft_Plc
        /// </summary>
        Sheet,
        /// <summary>
        /// indicates it is from composite block. This type of diagram can 
        /// be modified by users AND can be signed
        /// </summary>
        CompositeBlock
    }


    /// <summary>
    /// Together with the source name, these two enums are the arguments of
    /// FindSourceDescriptionDelegate that select a signal description.
    /// </summary>
    public enum SignalDirection { Input, Output };
    public enum SignalType {Logic, Data };
}
