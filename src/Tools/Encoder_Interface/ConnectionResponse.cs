/*
 * Lists three connection outcomes: answering, connected but silent, or unconnected.
 */
namespace Magnetic_Encoder_Programmer
{
    public enum ConnectionResponse
    {
        ConnectedOK,
        ConnectedNoResponse,
        NoConnection
    }
}
