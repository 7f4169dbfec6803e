// Stand-in for Measurement Computing's DAQ board library (MccDaq), which drives a device and is not
// to be had here: only the types that Form1 declares fields of, since nothing calls a member.
namespace MccDaq
{
    public class MccBoard
    {
    }

    public class ErrorInfo
    {
    }

    public enum Range
    {
    }

    public enum ScanOptions
    {
    }

    public enum DigitalPortType
    {
    }

    public enum DigitalPortDirection
    {
    }

    public enum DigitalLogicState
    {
    }
}
