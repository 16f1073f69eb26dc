// Simulated stand-in for the uEye SDK: the constants and the sensor description that CynoVel uses.
namespace uEyeDotNetUserLayer.DEFINES
{
	public enum DISPLAY_MODE
	{
		DISPLAY_MODE_DIB = 1
	}

	public enum AcqMode
	{
		FreezeSequenceWaitUntilEnd = 1
	}

	public struct SENSORINFO
	{
		/// <summary>2 for a colour sensor.</summary>
		public byte byColorMode;
	}
}
