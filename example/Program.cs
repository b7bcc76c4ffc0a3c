using System;
using System.Threading;
using Ftdi;
using Intel.GALDETRO.Services.PlatformControl;

// Plugs in a stand-in ThumbKing, opens a control for its detected platform and works each button.
string serialNumber = args.Length > 0 ? args[0] : "TK0001";
string description = args.Length > 1 ? args[1] : "Default";
FtdiDevice board = FtdiDevice.Attach(serialNumber, description);

IPlatformControl control = GPIOPlatformControlInterfaceControl.GetThumbKingDeviceInterface(serialNumber);
Console.WriteLine($"{serialNumber} ({description}) opened as {control.GetType().Name}");
control.OnFrontPanelStatusChanged += (s, e) => Console.WriteLine($"  LED changed: on = {((PlatformControlEventArgs)e).Status}");
control.OnFrontPanelException += (s, e) => Console.WriteLine($"  LED read failed: {((PlatformControlExceptionEventArgs)e).Ex.Message}");
control.ServerDownEvent += () => Console.WriteLine("  server down");
control.ServerUpEvent += () => Console.WriteLine("  server up");

// The action runs before the ports are read, so each printed row shows the levels the action left
// behind.
void Step(string name, Action action)
{
    action();
    Console.Write($"{name,-16}");
    // Each port prints as eight bits with bit 7 on the left, so after PushReset port A would print
    // 0 in the second place from the left, which is bit 6.
    foreach (string port in new[] { "A", "B", "C", "D" })
        Console.Write($" {port}={Convert.ToString(board.Read(port), 2).PadLeft(8, '0')}");
    Console.WriteLine();
}

Step("PushReset", control.PushReset);
Step("ReleaseReset", control.ReleaseReset);
Step("PulsePower(200)", () => control.PulsePower(200));
Step("ClearCMOS(200)", () => control.ClearCMOS(200));

Console.WriteLine($"LED on: {control.GetFrontPanelStatus()}");
// An input line that the platform drives low reads 0, and the LED is expected to read on only
// while B5 is low.
board.Drive("B", 5, false);
Console.WriteLine($"LED on after the platform drives B5 low: {control.GetFrontPanelStatus()}");

Console.WriteLine("Polling every 50 ms while the LED goes off");
control.GetFrontPanelStatusAsync(50);
// At a 50 ms period, each 200 ms sleep leaves time for about four polls on each side of the
// change.
Thread.Sleep(200);
board.Drive("B", 5, true);
Thread.Sleep(200);
control.RequestStop();

Console.WriteLine("Unplugging the board and plugging it back");
// Remove takes the board off the attached list and raises Removed, and Reattach puts it back and
// raises Arrived.
board.Remove();
board.Reattach();

// Port reads need the board only to be attached, not open, so this row still prints after the
// handle is closed.
Step("CloseInterface", () => GPIOPlatformControlInterfaceControl.CloseInterface(control));
