namespace SoundPatternRecognizer
{
    /// <summary>
    /// The USB serial number of the test rig. Form1 keeps a field of it; nothing reads it yet.
    /// </summary>
    class USBSerialNumber
    {
    }
}
