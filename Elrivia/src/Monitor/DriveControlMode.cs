namespace Elrivia.Monitor
{
	/// <summary>
	/// Control modes the drive reports and commands the program sends to it, with the raw values
	/// the drive uses.
	/// </summary>
	public enum DriveControlMode
	{
		InReset = -1,
		Keypad = 1,
		Local = 2,

		Forward = 1,
		Stop = 2,
		Reset = 3,
		Reverse = 4
	}
}
