/*
 * Runs LegCalibration.exe under mono as a child process, feeds it a script of sensor readings on
 * standard input, and checks the motor commands it prints and its exit code.
 */
using System.Diagnostics;
using Xunit;

public class Ev3Tests
{
    private static string Run(string readings, out int exitCode)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "LegCalibration.exe")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using (Process program = Process.Start(start))
        {
            program.StandardInput.Write(readings);
            // Closing standard input ends the script. All output is read before WaitForExit, so a
            // full output pipe cannot stall the child.
            program.StandardInput.Close();
            string output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            exitCode = program.ExitCode;
            // Carriage returns are dropped so the expected text can use plain newlines.
            return output.Replace("\r", "");
        }
    }

    [Fact]
    public void CalibratesBothLegsAgainstTheTouchSensor()
    {
        int exitCode;
        // Pressed twice before the release, then a press and release for each leg.
        string output = Run("100\n50\n0\n30\n100\n0\n100\n0\n", out exitCode);
        Assert.Equal(0, exitCode);
        Assert.Equal("StartSync CB 20 10\nStop CB True\nStart B 10\nStop B True\nMove B 10 90 True\nWait B\n" +
            "Start C 10\nStop C True\nMove C -10 90 True\nWait C\nResetCount CB\n", output);
    }
}
