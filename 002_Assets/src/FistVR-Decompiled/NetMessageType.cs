// The kinds of network message: written as an int before the payload (NetworkMessage.Bytes, NetworkMessage.Parse).
public enum NetMessageType
{
    Empty,
    Ping,
    String,
    Vector3,
    StartGame,
    NetPlayerCamera
}
