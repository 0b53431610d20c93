// The start of the EV3 leg-calibration program.
internal static class Start
{
    private static void Main()
    {
        _SmallBasicProgram._Main();
    }
}
