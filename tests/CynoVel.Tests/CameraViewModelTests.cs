/*
 * Drives CameraViewModel against the simulated uEye camera: each test sets view-model properties
 * or runs a command, then reads back, through camera.Eye, what the simulation stored. xUnit makes
 * a new instance of the class per test, so each test gets its own temporary folder, which the
 * constructor creates and Dispose removes. OK, Cancel and Reset finish on another thread, so those
 * tests wait on an event, for at most five seconds, before asserting. Tests that need no parameter
 * file pass null.
 */
using System;
using System.IO;
using System.Threading;
using Elronex.Camera;
using Xunit;

namespace CynoVel.Tests
{
	/// <summary>
	/// The camera dialog's jobs through CameraViewModel and the simulated camera (no WPF type is touched).
	/// </summary>
	public class CameraViewModelTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public CameraViewModelTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			// The recursive flag also deletes any camera.ini a test wrote; without it Delete
			// throws on a non-empty folder.
			Directory.Delete(folder, true);
		}

		/// <summary>Runs OK or Cancel (they run on a pool thread) and waits until the dialog is closed.</summary>
		private static void Close(CameraViewModel camera, bool ok)
		{
			ManualResetEvent closed = new ManualResetEvent(false);
			// The close callback now only sets the event, so the wait below returns when the
			// command has finished.
			camera.CloseDlg = () => closed.Set();
			(ok ? camera.CmdOK : camera.CmdCancel).Execute(null);
			// WaitOne returns false after 5000 ms, so a command that never closes fails the test
			// instead of hanging it.
			Assert.True(closed.WaitOne(5000));
		}

		private static int Rop(CameraViewModel camera)
		{
			int mode = 0, enable = 0;
			// Get returns the whole bit set as mode, while enable only says whether any bit is
			// set, so the helper returns mode.
			camera.Eye.RopEffect.Get(ref mode, ref enable);
			return mode;
		}

		[Fact]
		public void OkSavesTheParametersThatTheNextStartLoads()
		{
			string file = Path.Combine(folder, "camera.ini");
			using (CameraViewModel camera = new CameraViewModel(file))
			{
				camera.MasterGain = 40;
				camera.Blue = 25;
				camera.Gamma = 160;
				camera.VideoSize = 1;
				camera.AoiLeft = 100;
				camera.FlipVertical = true;
				Close(camera, true);
			}
			using (CameraViewModel camera = new CameraViewModel(file))
			{
				// Left 100 is a multiple of the left step 4 and within 1280 - 640 = 640, so the
				// camera keeps it unchanged.
				Assert.Equal(new[] { 40, 25, 160, 640, 480, 100 }, new[] { camera.MasterGain, camera.Blue, camera.Gamma, camera.AoiWidth, camera.AoiHeight, camera.AoiLeft });
				Assert.True(camera.FlipVertical);
				Assert.False(camera.FlipHorizontal);
				// The position sliders snap to the camera's steps from the start on.
				Assert.Equal(new[] { 4, 2 }, new[] { camera.AoiLeftInc, camera.AoiTopInc });
			}
		}

		[Fact]
		public void CancelClosesWithoutSaving()
		{
			string file = Path.Combine(folder, "camera.ini");
			using (CameraViewModel camera = new CameraViewModel(file))
			{
				camera.MasterGain = 40;
				Close(camera, false);
			}
			// The folder starts empty, so a missing file shows that Cancel wrote nothing.
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void GainsAndGammaReachTheCamera()
		{
			using (CameraViewModel camera = new CameraViewModel(null))
			{
				camera.MasterGain = 10;
				camera.Red = 20;
				camera.Green = 30;
				camera.Blue = 40;
				camera.Gamma = 220;
				int master = 0, red = 0, green = 0, blue = 0, gamma = 0;
				camera.Eye.Gain.Hardware.Scaled.GetMaster(ref master);
				camera.Eye.Gain.Hardware.Scaled.GetRed(ref red);
				camera.Eye.Gain.Hardware.Scaled.GetGreen(ref green);
				camera.Eye.Gain.Hardware.Scaled.GetBlue(ref blue);
				camera.Eye.SoftwareGamma.Get(ref gamma);
				Assert.Equal(new[] { 10, 20, 30, 40, 220 }, new[] { master, red, green, blue, gamma });
				Assert.True(camera.IsColor);
			}
		}

		[Fact]
		public void AoiIsRoundedDownToTheCameraSteps()
		{
			using (CameraViewModel camera = new CameraViewModel(null))
			{
				// Traced through SizeAOI.Set: 645 - 645 % 8 = 640, 483 - 483 % 4 = 480, 103 - 103
				// % 4 = 100, 51 - 51 % 2 = 50.
				camera.AoiWidth = 645;
				camera.AoiHeight = 483;
				camera.AoiLeft = 103;
				camera.AoiTop = 51;
				int left = 0, top = 0, width = 0, height = 0;
				camera.Eye.Size.AOI.Get(ref left, ref top, ref width, ref height);
				Assert.Equal(new[] { 640, 480, 100, 50 }, new[] { camera.AoiWidth, camera.AoiHeight, camera.AoiLeft, camera.AoiTop });
				Assert.Equal(new[] { 640, 480, 100, 50 }, new[] { width, height, left, top });
			}
		}

		[Fact]
		public void AoiTakesWhatTheCameraAccepts()
		{
			using (CameraViewModel camera = new CameraViewModel(null))
			{
				camera.AoiWidth = 640;
				camera.AoiLeft = 600;
				// The sensor is 1280 wide: the camera moves the area back, and the position range follows the size.
				camera.AoiWidth = 1000;
				// SizeAOI.Set clamps left to Min(1280 - 1000, 600) = 280, and GetPosRange gives
				// the same maximum for the new width.
				Assert.Equal(new[] { 1000, 280, 280 }, new[] { camera.AoiWidth, camera.AoiLeft, camera.AoiLeftMaximum });
				bool capturing = false;
				int memoryID = 0;
				camera.Eye.Acquisition.HasStarted(ref capturing);
				camera.Eye.Memory.GetActive(ref memoryID);
				Assert.True(capturing);
				// AllocateDefault pre-increments the id counter from 0, so any allocated memory
				// has an id of at least 1.
				Assert.NotEqual(0, memoryID);
			}
		}

		[Fact]
		public void VideoSizeSetsThePresetsAndFollowsTheAoi()
		{
			using (CameraViewModel camera = new CameraViewModel(null))
			{
				Assert.Equal(2, camera.VideoSize);
				camera.VideoSize = 0;
				Assert.Equal(new[] { 320, 200, 0 }, new[] { camera.AoiWidth, camera.AoiHeight, camera.VideoSize });
				camera.VideoSize = 1;
				// Moving the area without changing its size leaves VideoSize at 1.
				camera.AoiTop = 100;
				Assert.Equal(new[] { 640, 480, 1 }, new[] { camera.AoiWidth, camera.AoiHeight, camera.VideoSize });
				camera.VideoSize = 2;
				// At full sensor width and height the position range is 0..0, so left and top must
				// be 0.
				Assert.Equal(new[] { 1280, 1024, 0, 0 }, new[] { camera.AoiWidth, camera.AoiHeight, camera.AoiLeft, camera.AoiTop });
			}
		}

		[Fact]
		public void FlipsAreRopBits()
		{
			using (CameraViewModel camera = new CameraViewModel(null))
			{
				camera.FlipHorizontal = true;
				Assert.Equal(0x40, Rop(camera));
				camera.FlipVertical = true;
				// 0x40 | 8 = 0x48; clearing 0x40 again leaves 8.
				Assert.Equal(0x48, Rop(camera));
				camera.FlipHorizontal = false;
				Assert.Equal(8, Rop(camera));
			}
		}

		[Fact]
		public void ResetRestoresTheDefaultsAndRereadsThem()
		{
			using (CameraViewModel camera = new CameraViewModel(null))
			{
				camera.Red = 50;
				camera.Gamma = 300;
				camera.AoiWidth = 320;
				camera.FlipHorizontal = true;
				int buffer = 0;
				// The buffer id before Reset, to compare with the one Reset allocates.
				camera.Eye.Memory.GetActive(ref buffer);
				// FlipVertical is the last value Reset rereads; the command runs on a pool thread.
				ManualResetEvent reread = new ManualResetEvent(false);
				camera.PropertyChanged += (sender, e) => { if (e.PropertyName == "FlipVertical") reread.Set(); };
				camera.CmdReset.Execute(null);
				Assert.True(reread.WaitOne(5000));
				Assert.Equal(new[] { 0, 100, 1280, 1024 }, new[] { camera.Red, camera.Gamma, camera.AoiWidth, camera.AoiHeight });
				Assert.False(camera.FlipHorizontal);
				// ResetToDefault replaces all values with Defaults, where RopEffect is 0, so both
				// flip bits are gone.
				Assert.Equal(0, Rop(camera));
				// The image buffer is allocated anew for the default area.
				Assert.True(SpinWait.SpinUntil(() => { int active = 0; camera.Eye.Memory.GetActive(ref active); return active != buffer; }, 5000));
			}
		}
	}
}
