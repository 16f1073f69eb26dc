/*
 * Runs a camera settings dialog against a uEye camera opened through CuEye. The constructor opens
 * the device, loads a parameter file or the defaults, allocates image memory, starts capture and
 * copies the camera's gain, gamma, AOI and flip values into fields. Property setters send changed
 * values straight to the camera and raise PropertyChanged. The four AOI setters round to the
 * camera's step and call SetAoi, which applies the rectangle, reads back what the camera accepted
 * and reallocates image memory. VideoSize and SetAoi share the ignoreEvent flag so that nested AOI
 * setters do not apply the AOI again, and Dispose stops capture, frees the memory and closes the
 * device.
 */
using System;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using uEyeDotNetUserLayer;
using uEyeDotNetUserLayer.DEFINES;

namespace Elronex.Camera
{
	[ComVisible(false)]
	public class CameraViewModel : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Id of the image memory from AllocateDefault; the constructor and SetAoi set it, and
		/// SetAoi and Dispose free it.
		/// </summary>
		private int memoryID;

		private RelayCommand cmdOK;

		private RelayCommand cmdCancel;

		private RelayCommand cmdReset;

		private RelayCommand cmdAdvanced;

		/// <summary>
		/// Re-entry flag: while it is true, SetAoi returns at once, so setter calls made inside
		/// SetAoi or during a VideoSize change only update fields and notify.
		/// </summary>
		private bool ignoreEvent;

		/// <summary>
		/// Cached preset index; the getter recomputes it from the AOI on each read, and the setter
		/// compares against this cached value.
		/// </summary>
		private int videoSize;

		private int gamma;

		private int masterGain;

		private int redGain;

		private int greenGain;

		private int blueGain;

		private int aoiHeight;

		private int aoiWidth;

		private int aoiTop;

		private int aoiLeft;

		private int aoiHeightMinimum;

		private int aoiHeightMaximum;

		private int aoiWidthMinimum;

		private int aoiWidthMaximum;

		private int aoiLeftMinimum;

		private int aoiLeftMaximum;

		private int aoiTopMinimum;

		private int aoiTopMaximum;

		private int aoiHeightInc;

		private int aoiWidthInc;

		private int aoiTopInc;

		private int aoiLeftInc;

		/// <summary>
		/// Flip states are held as 0 or 1 because that value is passed as the enable argument to
		/// RopEffect.Set.
		/// </summary>
		private int flipHorizontal;

		private int flipVertical;

		private uEyeDotNetUserLayer.CuEye eye;

		private Action closeDlg;

		private string parameterFilename;

		private bool isAdvanced;

		private bool showAdvanced;

		private bool isColor;

		public event PropertyChangedEventHandler PropertyChanged;

		public string ParameterFilename
		{
			get
			{
				return parameterFilename;
			}
			set
			{
				parameterFilename = value;
			}
		}

		public uEyeDotNetUserLayer.CuEye Eye
		{
			get
			{
				return eye;
			}
			set
			{
				eye = value;
			}
		}

		public Action CloseDlg
		{
			get
			{
				return closeDlg;
			}
			set
			{
				closeDlg = value;
			}
		}

		public RelayCommand CmdOK
		{
			get
			{
				// The command ignores its parameter and starts CmdOKExecute with BeginInvoke, so
				// the camera work runs on a thread-pool thread and the command returns at once; no
				// EndInvoke is called, so an exception there does not reach the caller.
				return cmdOK ?? (cmdOK = new RelayCommand(delegate
				{
					((Action)CmdOKExecute).BeginInvoke(null, null);
				}));
			}
		}

		public RelayCommand CmdCancel
		{
			get
			{
				// Same pattern as CmdOK: the work runs on a thread-pool thread.
				return cmdCancel ?? (cmdCancel = new RelayCommand(delegate
				{
					((Action)CmdCancelExecute).BeginInvoke(null, null);
				}));
			}
		}

		public RelayCommand CmdReset
		{
			get
			{
				return cmdReset ?? (cmdReset = new RelayCommand(delegate
				{
					((Action)CmdResetExecute).BeginInvoke(null, null);
				}));
			}
		}

		public RelayCommand CmdAdvanced
		{
			get
			{
				return cmdAdvanced ?? (cmdAdvanced = new RelayCommand(delegate
				{
					((Action)CmdAdvancedExecute).BeginInvoke(null, null);
				}));
			}
		}

		public bool IsAdvanced
		{
			get
			{
				return isAdvanced;
			}
			set
			{
				isAdvanced = value;
			}
		}

		public bool ShowAdvanced
		{
			get
			{
				return showAdvanced;
			}
			set
			{
				showAdvanced = value;
			}
		}

		public int VideoSize
		{
			get
			{
				// Maps the current AOI to a preset: 320x200 gives 0, 640x480 gives 1, anything
				// else gives 2, so a 1280x1024 AOI reads as 2; the cached field is refreshed on
				// each read.
				if (aoiHeight == 200 && aoiWidth == 320)
				{
					videoSize = 0;
				}
				else if (aoiHeight == 480 && aoiWidth == 640)
				{
					videoSize = 1;
				}
				else
				{
					videoSize = 2;
				}
				return videoSize;
			}
			set
			{
				// Compared with the cached value, which matches the AOI only if the getter ran
				// since the last AOI change.
				if (value != videoSize)
				{
					videoSize = value;
					// The AOI setters below skip SetAoi while ignoreEvent is set. The final SetAoi
					// applies the complete rectangle.
					ignoreEvent = true;
					switch (videoSize)
					{
					case 0:
						AoiHeight = 200;
						AoiWidth = 320;
						AoiTop = 0;
						AoiLeft = 0;
						break;
					case 1:
						AoiHeight = 480;
						AoiWidth = 640;
						AoiTop = 0;
						AoiLeft = 0;
						break;
					// Any index other than 0 or 1 selects the largest size from the range last
					// read from the camera.
					default:
						AoiHeight = AoiHeightMaximum;
						AoiWidth = AoiWidthMaximum;
						AoiTop = 0;
						AoiLeft = 0;
						break;
					}
					// Cleared before SetAoi, because SetAoi returns immediately while the flag is
					// set and the new rectangle would then never reach the camera.
					ignoreEvent = false;
					SetAoi();
				}
			}
		}

		public int Gamma
		{
			get
			{
				return gamma;
			}
			set
			{
				if (value != gamma)
				{
					// The field and the notification come before the camera write; values loaded
					// by InitializeValues go straight into the field and skip this setter.
					gamma = value;
					DoPropertyChanged("Gamma");
					Eye.SoftwareGamma.Set(value);
				}
			}
		}

		public int MasterGain
		{
			get
			{
				return masterGain;
			}
			set
			{
				if (value != masterGain)
				{
					masterGain = value;
					DoPropertyChanged("MasterGain");
					Eye.Gain.Hardware.Scaled.SetMaster(masterGain);
				}
			}
		}

		public int Red
		{
			get
			{
				return redGain;
			}
			set
			{
				if (value != redGain)
				{
					redGain = value;
					DoPropertyChanged("Red");
					Eye.Gain.Hardware.Scaled.SetRed(redGain);
				}
			}
		}

		public int Green
		{
			get
			{
				return greenGain;
			}
			set
			{
				if (value != greenGain)
				{
					greenGain = value;
					DoPropertyChanged("Green");
					Eye.Gain.Hardware.Scaled.SetGreen(greenGain);
				}
			}
		}

		public int Blue
		{
			get
			{
				return blueGain;
			}
			set
			{
				if (value != blueGain)
				{
					blueGain = value;
					DoPropertyChanged("Blue");
					Eye.Gain.Hardware.Scaled.SetBlue(blueGain);
				}
			}
		}

		public bool IsColor
		{
			get
			{
				return isColor;
			}
			set
			{
				isColor = value;
			}
		}

		public int AoiHeightMinimum
		{
			get
			{
				return aoiHeightMinimum;
			}
			set
			{
				if (value != aoiHeightMinimum)
				{
					aoiHeightMinimum = value;
					DoPropertyChanged("AoiHeightMinimum");
				}
			}
		}

		public int AoiHeightMaximum
		{
			get
			{
				return aoiHeightMaximum;
			}
			set
			{
				if (value != aoiHeightMaximum)
				{
					aoiHeightMaximum = value;
					DoPropertyChanged("AoiHeightMaximum");
				}
			}
		}

		public int AoiWidthMinimum
		{
			get
			{
				return aoiWidthMinimum;
			}
			set
			{
				if (value != aoiWidthMinimum)
				{
					aoiWidthMinimum = value;
					DoPropertyChanged("AoiWidthMinimum");
				}
			}
		}

		public int AoiWidthMaximum
		{
			get
			{
				return aoiWidthMaximum;
			}
			set
			{
				if (value != aoiWidthMaximum)
				{
					aoiWidthMaximum = value;
					DoPropertyChanged("AoiWidthMaximum");
				}
			}
		}

		public int AoiHeight
		{
			get
			{
				return aoiHeight;
			}
			set
			{
				if (aoiHeight == value)
				{
					return;
				}
				int minWidth = 0;
				int minHeight = 0;
				int maxWidth = 0;
				int maxHeight = 0;
				int widthStep = 0;
				int heightStep = 0;
				// Only the height step from this query is used, and it is read fresh from the
				// camera on each change.
				Eye.Size.AOI.GetSizeRange(ref minWidth, ref minHeight, ref maxWidth, ref maxHeight, ref widthStep, ref heightStep);
				aoiHeight = value;
				// Rounds down to a multiple of the step, changing both the field and value: with
				// step 4, a request of 483 goes to 482, then 481, then 480 and stops there. A
				// value already on a multiple is kept.
				while (value % heightStep != 0)
				{
					value = --aoiHeight;
				}
				DoPropertyChanged("AoiHeight");
				// SetAoi applies the whole rectangle; when this setter runs inside SetAoi or
				// VideoSize, ignoreEvent makes that call return at once.
				SetAoi();
			}
		}

		public int AoiWidth
		{
			get
			{
				return aoiWidth;
			}
			set
			{
				if (aoiWidth == value)
				{
					return;
				}
				int minWidth = 0;
				int minHeight = 0;
				int maxWidth = 0;
				int maxHeight = 0;
				int widthStep = 0;
				int heightStep = 0;
				Eye.Size.AOI.GetSizeRange(ref minWidth, ref minHeight, ref maxWidth, ref maxHeight, ref widthStep, ref heightStep);
				aoiWidth = value;
				// Same rounding with the width step; for example, step 8 turns 650 into 648.
				while (value % widthStep != 0)
				{
					value = --aoiWidth;
				}
				DoPropertyChanged("AoiWidth");
				SetAoi();
			}
		}

		public int AoiLeftMinimum
		{
			get
			{
				return aoiLeftMinimum;
			}
			set
			{
				if (value != aoiLeftMinimum)
				{
					aoiLeftMinimum = value;
					DoPropertyChanged("AoiLeftMinimum");
				}
			}
		}

		public int AoiLeftMaximum
		{
			get
			{
				return aoiLeftMaximum;
			}
			set
			{
				if (value != aoiLeftMaximum)
				{
					aoiLeftMaximum = value;
					DoPropertyChanged("AoiLeftMaximum");
				}
			}
		}

		public int AoiTopMinimum
		{
			get
			{
				return aoiTopMinimum;
			}
			set
			{
				if (value != aoiTopMinimum)
				{
					aoiTopMinimum = value;
					DoPropertyChanged("AoiTopMinimum");
				}
			}
		}

		public int AoiTopMaximum
		{
			get
			{
				return aoiTopMaximum;
			}
			set
			{
				if (value != aoiTopMaximum)
				{
					aoiTopMaximum = value;
					DoPropertyChanged("AoiTopMaximum");
				}
			}
		}

		public int AoiHeightInc
		{
			get
			{
				return aoiHeightInc;
			}
			set
			{
				if (value != aoiHeightInc)
				{
					aoiHeightInc = value;
					DoPropertyChanged("AoiHeightInc");
				}
			}
		}

		public int AoiWidthInc
		{
			get
			{
				return aoiWidthInc;
			}
			set
			{
				if (value != aoiWidthInc)
				{
					aoiWidthInc = value;
					DoPropertyChanged("AoiWidthInc");
				}
			}
		}

		public int AoiTopInc
		{
			get
			{
				return aoiTopInc;
			}
			set
			{
				if (value != aoiTopInc)
				{
					aoiTopInc = value;
					DoPropertyChanged("AoiTopInc");
				}
			}
		}

		public int AoiLeftInc
		{
			get
			{
				return aoiLeftInc;
			}
			set
			{
				if (value != aoiLeftInc)
				{
					aoiLeftInc = value;
					DoPropertyChanged("AoiLeftInc");
				}
			}
		}

		public int AoiLeft
		{
			get
			{
				return aoiLeft;
			}
			set
			{
				if (aoiLeft == value)
				{
					return;
				}
				int minLeft = 0;
				int minTop = 0;
				int maxLeft = 0;
				int maxTop = 0;
				int leftStep = 0;
				int topStep = 0;
				// The position step comes from GetPosRange, not from the size range.
				Eye.Size.AOI.GetPosRange(ref minLeft, ref minTop, ref maxLeft, ref maxTop, ref leftStep, ref topStep);
				aoiLeft = value;
				// For example, a left step of 2 turns 13 into 12.
				while (value % leftStep != 0)
				{
					value = --aoiLeft;
				}
				DoPropertyChanged("AoiLeft");
				SetAoi();
			}
		}

		public int AoiTop
		{
			get
			{
				return aoiTop;
			}
			set
			{
				if (aoiTop == value)
				{
					return;
				}
				int minLeft = 0;
				int minTop = 0;
				int maxLeft = 0;
				int maxTop = 0;
				int leftStep = 0;
				int topStep = 0;
				Eye.Size.AOI.GetPosRange(ref minLeft, ref minTop, ref maxLeft, ref maxTop, ref leftStep, ref topStep);
				aoiTop = value;
				// Same rounding as AoiLeft, using the top step.
				while (value % topStep != 0)
				{
					value = --aoiTop;
				}
				DoPropertyChanged("AoiTop");
				SetAoi();
			}
		}

		public bool FlipHorizontal
		{
			get
			{
				if (flipHorizontal == 0)
				{
					return false;
				}
				return true;
			}
			set
			{
				// Acts only when the requested state differs from the stored one.
				if (value != (flipHorizontal != 0))
				{
					flipHorizontal = (value ? 1 : 0);
					// InitializeValues tests this same bit (0x40) to restore the state, so the two
					// values must stay equal.
					int mode = 64;
					Eye.RopEffect.Set(mode, flipHorizontal);
				}
			}
		}

		public bool FlipVertical
		{
			get
			{
				if (flipVertical == 0)
				{
					return false;
				}
				return true;
			}
			set
			{
				if (value != (flipVertical != 0))
				{
					flipVertical = (value ? 1 : 0);
					// InitializeValues tests this same bit (8) when it reads the state back.
					int mode = 8;
					Eye.RopEffect.Set(mode, flipVertical);
				}
			}
		}

		public CameraViewModel(string parameterFilename)
		{
			ShowAdvanced = false;
			ParameterFilename = parameterFilename;
			Eye = new uEyeDotNetUserLayer.CuEye();
			Eye.Device.Init(0, 0);
			// A null or empty file name falls back to the camera defaults instead of loading a
			// file.
			if (!string.IsNullOrEmpty(ParameterFilename))
			{
				Eye.Parameter.Load(ParameterFilename);
			}
			else
			{
				Eye.Parameter.ResetToDefault();
			}
			// The memory id is stored in memoryID; Dispose frees it and SetAoi replaces it.
			Eye.Memory.AllocateDefault(ref memoryID, true);
			Eye.Display.Mode.Set(DISPLAY_MODE.DISPLAY_MODE_DIB);
			// Starts continuous capture; SetAoi later restarts capture the same way if it was
			// running.
			Eye.Acquisition.Capture(AcqMode.FreezeSequenceWaitUntilEnd);
			SENSORINFO pInfo = default(SENSORINFO);
			Eye.Information.GetSensorInfo(ref pInfo);
			// IsColor is true only when the sensor info reports a color mode of 2.
			IsColor = pInfo.byColorMode == 2;
			// Values are read last, so the fields reflect the loaded file or the defaults.
			InitializeValues();
		}

		public void Dispose()
		{
			// Stops acquisition only if it is running, then frees memory before closing the
			// device, reversing the constructor's steps.
			bool pbActive = false;
			Eye.Acquisition.HasStarted(ref pbActive);
			if (pbActive)
			{
				Eye.Acquisition.Stop(AcqMode.FreezeSequenceWaitUntilEnd);
			}
			Eye.Memory.Free(memoryID);
			Eye.Device.Exit();
		}

		public void DisplayImage(int windowsHandle)
		{
			// Does nothing when no camera object is set.
			if (Eye != null)
			{
				int pnID = 0;
				// Draws whichever memory the camera reports as active into the given window
				// handle.
				Eye.Memory.GetActive(ref pnID);
				Eye.Display.DisplayImage.Set(pnID, windowsHandle, 2);
			}
		}

		private void InitializeValues()
		{
			// Reads straight into the backing fields by ref, so no setter runs: nothing is written
			// back to the camera and SetAoi is not triggered; the notifications below update
			// bindings.
			Eye.Gain.Hardware.Scaled.GetRed(ref redGain);
			Eye.Gain.Hardware.Scaled.GetGreen(ref greenGain);
			Eye.Gain.Hardware.Scaled.GetBlue(ref blueGain);
			Eye.Gain.Hardware.Scaled.GetMaster(ref masterGain);
			Eye.SoftwareGamma.Get(ref gamma);
			DoPropertyChanged("MasterGain");
			DoPropertyChanged("Red");
			DoPropertyChanged("Green");
			DoPropertyChanged("Blue");
			DoPropertyChanged("Gamma");
			int pnX = 0;
			int pnY = 0;
			// Only width and height are kept from this call; left and top come from GetOriginal
			// below, as they do in SetAoi.
			Eye.Size.AOI.Get(ref pnX, ref pnY, ref aoiWidth, ref aoiHeight);
			DoPropertyChanged("AoiWidth");
			DoPropertyChanged("AoiHeight");
			Eye.Size.AOI.GetSizeRange(ref aoiWidthMinimum, ref aoiHeightMinimum, ref aoiWidthMaximum, ref aoiHeightMaximum, ref aoiWidthInc, ref aoiHeightInc);
			DoPropertyChanged("AoiWidthMinimum");
			DoPropertyChanged("AoiHeightMinimum");
			DoPropertyChanged("AoiWidthMaximum");
			DoPropertyChanged("AoiHeightMaximum");
			DoPropertyChanged("AoiWidthInc");
			DoPropertyChanged("AoiHeightInc");
			Eye.Size.AOI.GetPosRange(ref aoiLeftMinimum, ref aoiTopMinimum, ref aoiLeftMaximum, ref aoiTopMaximum, ref aoiLeftInc, ref aoiTopInc);
			DoPropertyChanged("AoiLeftMinimum");
			DoPropertyChanged("AoiTopMinimum");
			DoPropertyChanged("AoiLeftMaximum");
			DoPropertyChanged("AoiTopMaximum");
			DoPropertyChanged("AoiLeftInc");
			DoPropertyChanged("AoiTopInc");
			Eye.Size.AOI.GetOriginal(ref aoiLeft, ref aoiTop, ref pnX, ref pnY);
			DoPropertyChanged("AoiLeft");
			DoPropertyChanged("AoiTop");
			int pnRopEffectMode = 0;
			int pnEnable = 0;
			Eye.RopEffect.Get(ref pnRopEffectMode, ref pnEnable);
			// Both flags are reset first so that a cleared bit leaves that state off; bits 0x40
			// and 8 match the modes the FlipHorizontal and FlipVertical setters pass.
			flipHorizontal = (flipVertical = 0);
			if ((pnRopEffectMode & 0x40) > 0)
			{
				flipHorizontal = 1;
			}
			if ((pnRopEffectMode & 8) > 0)
			{
				flipVertical = 1;
			}
			DoPropertyChanged("FlipHorizontal");
			DoPropertyChanged("FlipVertical");
		}

		private void SetAoi()
		{
			// Returns when called from inside another SetAoi or while VideoSize is setting several
			// AOI values.
			if (ignoreEvent)
			{
				return;
			}
			ignoreEvent = true;
			// Applies all four fields in one call, then reads back the values the camera reports.
			Eye.Size.AOI.Set(aoiLeft, aoiTop, aoiWidth, aoiHeight);
			int X = 0;
			int Y = 0;
			int SizeX = 0;
			int SizeY = 0;
			Eye.Size.AOI.Get(ref X, ref Y, ref SizeX, ref SizeY);
			// These setters see ignoreEvent set, so they round, store and notify but do not call
			// SetAoi again.
			AoiHeight = SizeY;
			AoiWidth = SizeX;
			int minWidth = 0;
			int minHeight = 0;
			int maxWidth = 0;
			int maxHeight = 0;
			int widthStep = 0;
			int heightStep = 0;
			Eye.Size.AOI.GetSizeRange(ref minWidth, ref minHeight, ref maxWidth, ref maxHeight, ref widthStep, ref heightStep);
			// Ranges and steps are read again after each change and pushed through setters that
			// notify only when a value differs.
			AoiHeightMinimum = minHeight;
			AoiHeightMaximum = maxHeight;
			AoiWidthMinimum = minWidth;
			AoiWidthMaximum = maxWidth;
			AoiHeightInc = heightStep;
			AoiWidthInc = widthStep;
			int minLeft = 0;
			int minTop = 0;
			int maxLeft = 0;
			int maxTop = 0;
			int leftStep = 0;
			int topStep = 0;
			Eye.Size.AOI.GetPosRange(ref minLeft, ref minTop, ref maxLeft, ref maxTop, ref leftStep, ref topStep);
			AoiLeftMinimum = minLeft;
			AoiLeftMaximum = maxLeft;
			AoiTopMinimum = minTop;
			AoiTopMaximum = maxTop;
			AoiTopInc = topStep;
			AoiLeftInc = leftStep;
			Eye.Size.AOI.GetOriginal(ref X, ref Y, ref SizeX, ref SizeY);
			AoiLeft = X;
			AoiTop = Y;
			// Acquisition is stopped around the memory swap and then restored: a running capture
			// restarts, otherwise Freeze is called on the new memory.
			bool pbActive = false;
			Eye.Acquisition.HasStarted(ref pbActive);
			if (pbActive)
			{
				Eye.Acquisition.Stop(AcqMode.FreezeSequenceWaitUntilEnd);
			}
			Eye.Memory.Free(memoryID);
			Eye.Memory.AllocateDefault(ref memoryID, true);
			if (pbActive)
			{
				Eye.Acquisition.Capture(AcqMode.FreezeSequenceWaitUntilEnd);
			}
			else
			{
				Eye.Acquisition.Freeze(AcqMode.FreezeSequenceWaitUntilEnd);
			}
			// Cleared last so that the next setter change applies the AOI again.
			ignoreEvent = false;
		}

		private void DoPropertyChanged(string propertyName)
		{
	// Nothing is raised when there are no subscribers.
	if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void CmdOKExecute()
		{
			// Parameters are saved only when a file name was given; the dialog closes either way.
			if (!string.IsNullOrEmpty(ParameterFilename))
			{
				Eye.Parameter.Save(ParameterFilename);
			}
			// Runs on the thread-pool thread started by CmdOK, as does the CloseDlg call in
			// CmdCancelExecute.
			CloseDlg();
		}

		private void CmdCancelExecute()
		{
			CloseDlg();
		}

		private void CmdResetExecute()
		{
			// Resets the defaults and re-reads the fields without writing to the camera, then
			// SetAoi applies the AOI and reallocates memory.
			Eye.Parameter.ResetToDefault();
			InitializeValues();
			SetAoi();
		}

		private void CmdAdvancedExecute()
		{
			// The ShowAdvanced setter raises no event, so the notification is sent here.
			ShowAdvanced = true;
			DoPropertyChanged("ShowAdvanced");
		}
	}
}
