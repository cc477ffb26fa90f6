using MELDEVEX.BinConversion;

// The payload of a NetworkMessage: writes itself after the message type and reads itself back in the same order.
public interface IMessagePayload
{
    void WriteBytes(BinWriter writer);

    void ReadFrom(BinReader reader);
}
