/*
 * Calibrates two leg motors with one touch sensor by turning each leg until the sensor is pressed
 * and then released, backing it off 90 degrees, and finally zeroing both rotation counters. The
 * right leg is aligned fully before the left leg starts.
 */
using Microsoft.SmallBasic.Library;

internal sealed class _SmallBasicProgram
{
	private static Primitive left_leg;
	private static Primitive right_leg;
	private static Primitive calibration_power;
	private static Primitive touch_sensor;
	private static Primitive legs;
	internal static void _Main()
	{
		Microsoft.SmallBasic.Library.Internal.SmallBasicApplication.BeginProgram();
		left_leg = "C";
		right_leg = "B";
		calibration_power = 10;
		touch_sensor = 3;
		// The port letters join to "CB", so one call addresses both motors.
		legs = left_leg + right_leg;
		// Runs the two legs at unequal powers, 20 and 10, until the sensor reads 0, meaning it is
		// not pressed.
		SmallBasicEV3Extension.Motor.StartSync(legs, calibration_power + 10, calibration_power);
		while (Primitive.ConvertToBoolean(SmallBasicEV3Extension.Sensor.ReadPercent(touch_sensor) > 0))
		{
		}
		SmallBasicEV3Extension.Motor.Stop(legs, "True");
		SmallBasicEV3Extension.Motor.Start(right_leg, calibration_power);
		// Waiting for a full press and then its release stops the leg at the point where it leaves
		// the switch.
		while (Primitive.ConvertToBoolean(SmallBasicEV3Extension.Sensor.ReadPercent(touch_sensor) < 100))
		{
		}
		while (Primitive.ConvertToBoolean(SmallBasicEV3Extension.Sensor.ReadPercent(touch_sensor) > 0))
		{
		}
		SmallBasicEV3Extension.Motor.Stop(right_leg, "True");
		// Turns the right leg 90 degrees with braking, and Wait blocks until it finishes so the
		// left leg does not start early.
		SmallBasicEV3Extension.Motor.Move(right_leg, calibration_power, 90, "True");
		SmallBasicEV3Extension.Motor.Wait(right_leg);
		SmallBasicEV3Extension.Motor.Start(left_leg, calibration_power);
		while (Primitive.ConvertToBoolean(SmallBasicEV3Extension.Sensor.ReadPercent(touch_sensor) < 100))
		{
		}
		while (Primitive.ConvertToBoolean(SmallBasicEV3Extension.Sensor.ReadPercent(touch_sensor) > 0))
		{
		}
		SmallBasicEV3Extension.Motor.Stop(left_leg, "True");
		// Negative power turns the left leg 90 degrees in the reverse direction from the right
		// leg's move.
		SmallBasicEV3Extension.Motor.Move(left_leg, -1 * calibration_power, 90, "True");
		SmallBasicEV3Extension.Motor.Wait(left_leg);
		// Zeroing both counters makes this aligned pose position zero.
		SmallBasicEV3Extension.Motor.ResetCount(legs);
		Microsoft.SmallBasic.Library.TextWindow.PauseIfVisible();
		Microsoft.SmallBasic.Library.Internal.SmallBasicApplication.EndProgram();
	}
}
