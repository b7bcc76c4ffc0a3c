using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ftdi;
using Intel.GALDETRO.Data.PlatformObject;
using Intel.GALDETRO.Services.PlatformControl;
using Intel.GALDETRO.Services.PlatformDetection;
using Xunit;
using static Intel.GALDETRO.Services.PlatformControl.GPIOPlatformControlInterfaceControl;

// The tests share the stand-in's list of boards.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.GALDETRO.Tests
{
    public class PlatformControlTests : IDisposable
    {
        private readonly FtdiDevice board;
        private readonly IPlatformControl control;

        public PlatformControlTests()
        {
            board = FtdiDevice.Attach("TK01", "Default");
            // The cast chooses the overload that takes a platform.
            control = GetThumbKingDeviceInterface((PlatformObject)null, true);
        }

        public void Dispose()
        {
            CloseInterface(control);
            // Only boards that are still attached are listed, so a board a test has already
            // removed is not removed again.
            foreach (FtdiDevice device in FtdiDevice.GetDevices())
                device.Remove();
        }

        /// <summary>
        /// For example, if port A reads 10111111, then bit 6 is 0 and High("A", 6) is false.
        /// </summary>
        private bool High(string port, int gpio)
        {
            return (board.Read(port) >> gpio & 1) == 1;
        }

        [Fact]
        public void OpensByPlatformByIdOrByDetection()
        {
            // The detected platform is static, so without forcing this may be the one cached by an
            // earlier test.
            PlatformObject platform = PlatformDetectionManager.DetectPlatform(false);
            IPlatformControl[] controls =
            {
                GetThumbKingDeviceInterface(platform), GetThumbKingDeviceInterface(platform, "TK01"), GetThumbKingDeviceInterface()
            };
            Assert.All(controls, c => Assert.IsType<GPIOPlatformControl>(c));
            Assert.All(controls, CloseInterface);
        }

        [Fact]
        public void AnIdHoldingMdvpInAnyCaseOrTheCnlPlatformGivesCnlMiniDvp()
        {
            FtdiDevice.Attach("TK02", "CNL_MiniDVP");
            FtdiDevice.Attach("mDvP03", "Other");
            // After TK01 is removed, TK02 is first in the attached list, and forced detection
            // finds CNL_MiniDVP from its description.
            board.Remove();
            PlatformObject cnl = PlatformDetectionManager.DetectPlatform(true);
            // This platform is named "Other", so only the "mDvP" in its id can lead to CnlMiniDvp.
            PlatformObject other = new PlatformObject { PlatformName = "Other", GpioPorts = cnl.GpioPorts };
            IPlatformControl[] controls = { GetThumbKingDeviceInterface(cnl, "TK02"), GetThumbKingDeviceInterface(other, "mDvP03") };
            Assert.All(controls, c => Assert.IsType<CnlMiniDvp>(c));
            Assert.All(controls, CloseInterface);
        }

        [Fact]
        public void AFailedOpenIsTriedOnceMoreAfterTwoSeconds()
        {
            PlatformObject platform = PlatformDetectionManager.DetectPlatform(false);
            // TK04 arrives after 500 ms. The open is expected to fail once and then succeed on a
            // second try after two seconds.
            Task.Delay(500).ContinueWith(t => FtdiDevice.Attach("TK04", "Default"));
            Stopwatch watch = Stopwatch.StartNew();
            CloseInterface(GetThumbKingDeviceInterface(platform, "TK04"));
            Assert.InRange(watch.ElapsedMilliseconds, 2000, 10000);
            // TK05 is never attached, so the second try fails too, and the IOException from
            // FtdiDevice.Open is expected to reach the caller.
            Assert.Throws<IOException>(() => GetThumbKingDeviceInterface(platform, "TK05"));
        }

        [Fact]
        public void ResetIsPulledLowThenLetGoHigh()
        {
            control.PushReset();
            // A pushed pin is an output with its latch bit cleared, so it reads 0. A released pin
            // is an input that nothing drives, so it reads 1.
            Assert.False(High("A", 6));
            control.ReleaseReset();
            Assert.True(High("A", 6));
        }

        [Fact]
        public async Task PowerIsPulledLowThenLetGoHighAndPulsedForATime()
        {
            control.PushPower();
            Assert.False(High("B", 3));
            control.ReleasePower();
            Assert.True(High("B", 3));
            // The 200 ms sample falls inside the 500 ms pulse.
            Task pulse = Task.Run(() => control.PulsePower(500));
            Thread.Sleep(200);
            Assert.False(High("B", 3));
            await pulse;
            Assert.True(High("B", 3));
        }

        [Fact]
        public async Task ClearCmosHoldsItsPinLowForThreeSecondsOrTheTimeGiven()
        {
            Stopwatch watch = Stopwatch.StartNew();
            // With no argument, the pin is expected to stay low for at least 3000 ms. The sample
            // at 500 ms falls within that time.
            Task clear = Task.Run(() => control.ClearCMOS());
            Thread.Sleep(500);
            Assert.False(High("A", 7));
            await clear;
            Assert.True(High("A", 7));
            Assert.True(watch.ElapsedMilliseconds >= 3000);
            watch.Restart();
            control.ClearCMOS(300);
            Assert.True(watch.ElapsedMilliseconds >= 300);
            Assert.True(High("A", 7));
        }

        [Fact]
        public void TheLedReadsOnOnlyWhileLowAndOffWhenTheReadFails()
        {
            List<EventArgs> errors = new List<EventArgs>();
            control.OnFrontPanelException += (s, e) => errors.Add(e);
            // B5 is not driven, so it reads high and the LED reads off.
            Assert.False(control.GetFrontPanelStatus());
            board.Drive("B", 5, false);
            Assert.True(control.GetFrontPanelStatus());
            Assert.Empty(errors);
            board.Remove();
            // After removal, Read throws an IOException. The control is expected to report it once
            // through the event and return off.
            Assert.False(control.GetFrontPanelStatus());
            Assert.IsType<IOException>(((PlatformControlExceptionEventArgs)Assert.Single(errors)).Ex);
        }

        [Fact]
        public void PollingRaisesCompletedEveryPollAndChangedOnlyOnAChange()
        {
            List<bool> changes = new List<bool>();
            HashSet<int> pollers = new HashSet<int>();
            int completed = 0;
            control.OnFrontPanelStatusChanged += (s, e) => { lock (changes) changes.Add(((PlatformControlEventArgs)e).Status); };
            control.OnFrontPanelStatusCompleted += (s, e) => { Interlocked.Increment(ref completed); lock (pollers) pollers.Add(Environment.CurrentManagedThreadId); };
            // B5 is low before the first poll, so that poll counts as a change to on. The restart
            // below, with B5 high, adds no change, which leaves the expected list as true and then
            // false.
            board.Drive("B", 5, false);
            control.GetFrontPanelStatusAsync(20);
            Assert.True(SpinWait.SpinUntil(() => completed >= 5, 5000));
            board.Drive("B", 5, true);
            Assert.True(SpinWait.SpinUntil(() => completed >= 10, 5000));
            // Polling started again within one period leaves only the new thread running.
            control.RequestStop();
            control.GetFrontPanelStatusAsync(20);
            Thread.Sleep(100);
            // Threads left over from the first polling run are cleared after 100 ms. Any thread
            // seen in the next 200 ms must still be running, and only one is expected.
            lock (pollers) pollers.Clear();
            Thread.Sleep(200);
            lock (pollers) Assert.Single(pollers);
            control.RequestStop();
            Thread.Sleep(100);
            // 100 ms after the stop, no poll should still be completing.
            int stopped = completed;
            Thread.Sleep(100);
            Assert.Equal(stopped, completed);
            Assert.Equal(new[] { true, false }, changes);
        }

        [Fact]
        public void TheBoardGoingAwayAndComingBackIsRelayed()
        {
            List<string> events = new List<string>();
            control.ServerDownEvent += () => events.Add("down");
            control.ServerUpEvent += () => events.Add("up");
            board.Remove();
            board.Reattach();
            Assert.Equal(new[] { "down", "up" }, events);
        }

        [Fact]
        public void CnlMiniDvpDrivesPortCPinZeroLowOnOpenAndHighOnClose()
        {
            FtdiDevice cnlBoard = FtdiDevice.Attach("MDVP06", "CNL_MiniDVP");
            board.Remove();
            IPlatformControl cnl = GetThumbKingDeviceInterface(PlatformDetectionManager.DetectPlatform(true), "MDVP06");
            // Opening is expected to leave C0 reading 0.
            Assert.Equal(0, cnlBoard.Read("C") & 1);
            // C0 is also driven low from the platform's side, so reading 1 after close means the
            // line is an output whose latch bit is set. An input here would read 0.
            cnlBoard.Drive("C", 0, false);
            CloseInterface(cnl);
            Assert.Equal(1, cnlBoard.Read("C") & 1);
            // Every handle opened on this board is expected to have been released.
            Assert.False(cnlBoard.IsOpen);
        }

        [Fact]
        public void DetectionKeepsItsPlatformUntilForced()
        {
            Assert.Equal("Default", PlatformDetectionManager.DetectPlatform(true).PlatformName);
            board.Remove();
            FtdiDevice.Attach("TK07", "CNL_MiniDVP");
            // The cached Default platform is still returned even though a CNL board is now
            // attached.
            Assert.Equal("Default", PlatformDetectionManager.DetectPlatform(false).PlatformName);
            // The CNL_MiniDVP entry in Platforms.xml is expected to list three ports.
            Assert.Equal(3, PlatformDetectionManager.DetectPlatform(true).GpioPorts.Count);
        }

        [Fact]
        public void CloseStopsTheRelayAndReleasesTheBoard()
        {
            bool down = false;
            control.ServerDownEvent += () => down = true;
            CloseInterface(control);
            // Closing null is expected not to throw.
            CloseInterface(null);
            Assert.False(board.IsOpen);
            board.Remove();
            // After close, the control is expected to no longer pass on the board's removal.
            Assert.False(down);
        }
    }
}
