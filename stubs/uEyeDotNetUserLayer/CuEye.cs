// Simulated stand-in for the uEye SDK: one colour camera of 1280 x 1024 that keeps what is set
// (area of interest on its steps and inside the sensor, gains, gamma, rop-effect bits, memory ids,
// capture state) and writes and reads those values in a parameter file. It takes no images and
// sends no frame messages, so nothing is ever drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using uEyeDotNetUserLayer.DEFINES;

namespace uEyeDotNetUserLayer
{
	public class CuEye
	{
		internal const int SensorWidth = 1280, SensorHeight = 1024, MinWidth = 32, MinHeight = 4;
		internal const int WidthStep = 8, HeightStep = 4, LeftStep = 4, TopStep = 2;

		internal static readonly Dictionary<string, int> Defaults = new Dictionary<string, int>
		{
			{ "AoiLeft", 0 }, { "AoiTop", 0 }, { "AoiWidth", SensorWidth }, { "AoiHeight", SensorHeight },
			{ "Master", 0 }, { "Red", 0 }, { "Green", 0 }, { "Blue", 0 }, { "Gamma", 100 }, { "RopEffect", 0 }
		};

		internal Dictionary<string, int> values = new Dictionary<string, int>(Defaults);
		internal int nextMemoryID, activeMemoryID;
		internal bool capturing;

		public Device Device { get; }
		public Parameter Parameter { get; }
		public Memory Memory { get; }
		public Display Display { get; }
		public Acquisition Acquisition { get; }
		public Information Information { get; }
		public Gain Gain { get; }
		public SoftwareGamma SoftwareGamma { get; }
		public Size Size { get; }
		public RopEffect RopEffect { get; }
		public EnableMessage EnableMessage { get; }

		public CuEye()
		{
			Device = new Device();
			Parameter = new Parameter { eye = this };
			Memory = new Memory { eye = this };
			Display = new Display { Mode = new DisplayMode(), DisplayImage = new DisplayImage() };
			Acquisition = new Acquisition { eye = this };
			Information = new Information();
			Gain = new Gain { Hardware = new GainHardware { Scaled = new GainScaled { eye = this } } };
			SoftwareGamma = new SoftwareGamma { eye = this };
			Size = new Size { AOI = new SizeAOI { eye = this } };
			RopEffect = new RopEffect { eye = this };
			EnableMessage = new EnableMessage();
		}
	}

	public abstract class CameraPart
	{
		internal CuEye eye;
	}

	public class Device
	{
		/// <summary>The simulated camera is open from its creation on, with its default settings.</summary>
		public void Init(int cameraID, int windowHandle)
		{
		}

		public void Exit()
		{
		}
	}

	public class Parameter : CameraPart
	{
		/// <summary>Writes the settings as Name=value lines; a file that cannot be written is left.</summary>
		public void Save(string fileName)
		{
			try
			{
				File.WriteAllLines(fileName, eye.values.Select(value => value.Key + "=" + value.Value));
			}
			catch (IOException)
			{
			}
		}

		/// <summary>Reads the settings Save wrote; settings stay unchanged when the file cannot be read.</summary>
		public void Load(string fileName)
		{
			string[] lines;
			try
			{
				lines = File.ReadAllLines(fileName);
			}
			catch (IOException)
			{
				return;
			}
			foreach (string line in lines)
			{
				string[] pair = line.Split('=');
				int value;
				if (pair.Length == 2 && eye.values.ContainsKey(pair[0]) && int.TryParse(pair[1], out value))
				{
					eye.values[pair[0]] = value;
				}
			}
		}

		public void ResetToDefault()
		{
			eye.values = new Dictionary<string, int>(CuEye.Defaults);
		}
	}

	public class Memory : CameraPart
	{
		public void AllocateDefault(ref int memoryID, bool makeActive)
		{
			memoryID = ++eye.nextMemoryID;
			if (makeActive)
			{
				eye.activeMemoryID = memoryID;
			}
		}

		/// <summary>The next AllocateDefault makes the new memory the active one.</summary>
		public void Free(int memoryID)
		{
		}

		public void GetActive(ref int memoryID)
		{
			memoryID = eye.activeMemoryID;
		}
	}

	public class Display
	{
		public DisplayMode Mode { get; internal set; }
		public DisplayImage DisplayImage { get; internal set; }
	}

	public class DisplayMode
	{
		/// <summary>The simulated camera draws nothing, in any mode.</summary>
		public void Set(DISPLAY_MODE mode)
		{
		}
	}

	public class DisplayImage
	{
		/// <summary>The simulated camera has no image, so nothing is drawn into the window.</summary>
		public void Set(int memoryID, int windowHandle, int mode)
		{
		}
	}

	public class Acquisition : CameraPart
	{
		public void Capture(AcqMode mode)
		{
			eye.capturing = true;
		}

		/// <summary>Takes a single frame while not in capture; the simulated camera has none to take.</summary>
		public void Freeze(AcqMode mode)
		{
		}

		public void Stop(AcqMode mode)
		{
			eye.capturing = false;
		}

		public void HasStarted(ref bool started)
		{
			started = eye.capturing;
		}
	}

	public class Information
	{
		public void GetSensorInfo(ref SENSORINFO info)
		{
			info.byColorMode = 2;
		}
	}

	public class Gain
	{
		public GainHardware Hardware { get; internal set; }
	}

	public class GainHardware
	{
		public GainScaled Scaled { get; internal set; }
	}

	public class GainScaled : CameraPart
	{
		public void GetMaster(ref int gain) { gain = eye.values["Master"]; }
		public void SetMaster(int gain) { eye.values["Master"] = gain; }
		public void GetRed(ref int gain) { gain = eye.values["Red"]; }
		public void SetRed(int gain) { eye.values["Red"] = gain; }
		public void GetGreen(ref int gain) { gain = eye.values["Green"]; }
		public void SetGreen(int gain) { eye.values["Green"] = gain; }
		public void GetBlue(ref int gain) { gain = eye.values["Blue"]; }
		public void SetBlue(int gain) { eye.values["Blue"] = gain; }
	}

	public class SoftwareGamma : CameraPart
	{
		public void Get(ref int gamma) { gamma = eye.values["Gamma"]; }
		public void Set(int gamma) { eye.values["Gamma"] = gamma; }
	}

	public class Size
	{
		public SizeAOI AOI { get; internal set; }
	}

	public class SizeAOI : CameraPart
	{
		/// <summary>Takes the area rounded down to the steps and moved or cut to lie on the sensor.</summary>
		public void Set(int left, int top, int width, int height)
		{
			width = Math.Max(CuEye.MinWidth, Math.Min(CuEye.SensorWidth, width - width % CuEye.WidthStep));
			height = Math.Max(CuEye.MinHeight, Math.Min(CuEye.SensorHeight, height - height % CuEye.HeightStep));
			eye.values["AoiWidth"] = width;
			eye.values["AoiHeight"] = height;
			eye.values["AoiLeft"] = Math.Max(0, Math.Min(CuEye.SensorWidth - width, left - left % CuEye.LeftStep));
			eye.values["AoiTop"] = Math.Max(0, Math.Min(CuEye.SensorHeight - height, top - top % CuEye.TopStep));
		}

		public void Get(ref int left, ref int top, ref int width, ref int height)
		{
			left = eye.values["AoiLeft"];
			top = eye.values["AoiTop"];
			width = eye.values["AoiWidth"];
			height = eye.values["AoiHeight"];
		}

		/// <summary>The area on the sensor; the simulated camera reports it as Get does.</summary>
		public void GetOriginal(ref int left, ref int top, ref int width, ref int height)
		{
			Get(ref left, ref top, ref width, ref height);
		}

		public void GetSizeRange(ref int minWidth, ref int minHeight, ref int maxWidth, ref int maxHeight, ref int widthStep, ref int heightStep)
		{
			minWidth = CuEye.MinWidth;
			minHeight = CuEye.MinHeight;
			maxWidth = CuEye.SensorWidth;
			maxHeight = CuEye.SensorHeight;
			widthStep = CuEye.WidthStep;
			heightStep = CuEye.HeightStep;
		}

		/// <summary>The position range leaves room for the current size on the sensor.</summary>
		public void GetPosRange(ref int minLeft, ref int minTop, ref int maxLeft, ref int maxTop, ref int leftStep, ref int topStep)
		{
			minLeft = 0;
			minTop = 0;
			maxLeft = CuEye.SensorWidth - eye.values["AoiWidth"];
			maxTop = CuEye.SensorHeight - eye.values["AoiHeight"];
			leftStep = CuEye.LeftStep;
			topStep = CuEye.TopStep;
		}
	}

	public class RopEffect : CameraPart
	{
		/// <summary>Sets or clears the effect's bit (0x40 mirrors left-right, 8 up-down).</summary>
		public void Set(int mode, int enable)
		{
			eye.values["RopEffect"] = enable != 0 ? eye.values["RopEffect"] | mode : eye.values["RopEffect"] & ~mode;
		}

		public void Get(ref int mode, ref int enable)
		{
			mode = eye.values["RopEffect"];
			enable = mode != 0 ? 1 : 0;
		}
	}

	public class EnableMessage
	{
		/// <summary>The simulated camera takes no frames to report.</summary>
		public void Enable(int message, int windowHandle)
		{
		}
	}
}
