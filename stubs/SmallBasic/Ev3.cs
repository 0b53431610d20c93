// Stand-in for the EV3 brick of the Small Basic EV3 extension: each Motor call prints one line, its name and
// arguments (for example "StartSync CB 20 10"), and Sensor.ReadPercent takes the sensor's next reading from
// standard input, a number a line. At the end of the input the program stops with a message. Left out: every
// other motor, sensor, button, LCD and speaker call, and the brick itself.
using System;
using Microsoft.SmallBasic.Library;

namespace SmallBasicEV3Extension
{
    public static class Motor
    {
        private static void Print(string name, params Primitive[] arguments)
        {
            Console.WriteLine(name + " " + string.Join(" ", arguments));
        }

        public static void StartSync(Primitive ports, Primitive speed1, Primitive speed2) { Print("StartSync", ports, speed1, speed2); }

        public static void Start(Primitive ports, Primitive speed) { Print("Start", ports, speed); }

        public static void Stop(Primitive ports, Primitive brake) { Print("Stop", ports, brake); }

        public static void Move(Primitive ports, Primitive speed, Primitive degrees, Primitive brake) { Print("Move", ports, speed, degrees, brake); }

        public static void Wait(Primitive ports) { Print("Wait", ports); }

        public static void ResetCount(Primitive ports) { Print("ResetCount", ports); }
    }

    public static class Sensor
    {
        public static Primitive ReadPercent(Primitive port)
        {
            string reading = Console.ReadLine();
            if (reading == null)
            {
                Console.Error.WriteLine("The readings of the sensor on port " + port + " ran out.");
                Environment.Exit(1);
            }

            return reading.Trim();
        }
    }
}
