/*
 * Payload structs for network messages, each implementing IMessagePayload through a WriteBytes and
 * ReadFrom pair. ReadFrom reads the same fields, in the same order and with the same types, that
 * WriteBytes writes, so the two methods of each struct must change together. Payloads range from
 * empty to a string, two integers, a timestamp or three floats.
 */
using MELDEVEX.BinConversion;

/// <summary>
/// Carries no data; both methods leave the stream untouched.
/// </summary>
public struct EmptyNetMessage : IMessagePayload {
    public void WriteBytes(BinWriter writer) {
        
    }

    public void ReadFrom(BinReader reader) {
        
    }
}

public struct PingNetMessage : IMessagePayload {
    public long startMilliseconds;

    /// <summary>
    /// Local clock time in milliseconds: with 10,000 ticks per millisecond, 25,000,000 ticks gives
    /// 2,500.
    /// </summary>
    public static long CurrentMilliseconds {
        get {
            return System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
        }
    }

    public PingNetMessage(long startMilliseconds) {
        this.startMilliseconds = startMilliseconds;
    }
    
    public void WriteBytes(BinWriter writer) {
        // Written as a 64-bit value to match the ReadInt64 in ReadFrom.
        writer.Write(startMilliseconds);
    }

    public void ReadFrom(BinReader reader) {
        startMilliseconds = reader.ReadInt64();
    }
}

/// <summary>
/// Serialized as two Int32 values: gameMode first, then seed.
/// </summary>
public struct StartGameNetMessage : IMessagePayload {
    private int gameMode;

    public int GameMode
    {
        get
        {
            return gameMode;
        }
    }

    private int seed;

    public int Seed
    {
        get
        {
            return seed;
        }
    }

    public StartGameNetMessage(int gameMode, int seed) {
        this.gameMode = gameMode;
        this.seed = seed;
    }
    
    public void WriteBytes(BinWriter writer) {
        writer.Write(gameMode);
        writer.Write(seed);
    }

    public void ReadFrom(BinReader reader) {
        gameMode = reader.ReadInt32();
        seed = reader.ReadInt32();
    }
}


public struct StringNetMessage : IMessagePayload {
    public string data;

    public StringNetMessage(string data) {
        this.data = data;
    }
    
    public void WriteBytes(BinWriter writer) {
        // The same true flag is passed here and to ReadString, so both sides use the same string
        // encoding option.
        writer.Write(data, true);
    }

    public void ReadFrom(BinReader reader) {
        data = reader.ReadString(true);
    }
}

/// <summary>
/// Serialized as three floats in x, y, z order.
/// </summary>
public struct Vector3NetMessage : IMessagePayload {
    private float x, y, z;

    public Vector3NetMessage(float x, float y, float z) {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    
    public void WriteBytes(BinWriter writer) {
        writer.Write(x);
        writer.Write(y);
        writer.Write(z);
    }

    public void ReadFrom(BinReader reader) {
        x = reader.ReadFloat();
        y = reader.ReadFloat();
        z = reader.ReadFloat();
    }
}
