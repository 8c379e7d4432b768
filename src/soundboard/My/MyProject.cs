namespace soundboard.My
{
    // The Visual Basic "My" namespace that the conversion to C# left out; Form1 plays its sounds through Computer.Audio.
    internal static class MyProject
    {
        internal static Microsoft.VisualBasic.Devices.Computer Computer { get; } = new Microsoft.VisualBasic.Devices.Computer();
    }
}
