/*
 * Static read and write routines for sending cards, decks and grid coordinates through Unity's
 * networking NetworkReader and NetworkWriter. Each _Write method has a matching _Read method that
 * must consume the same fields in the same order. A card is its value then its suit, a deck is its
 * card array then its identifier, and a coordinate is x then y. Arrays carry a 16-bit count before
 * their elements.
 */
namespace Unity
{
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class GeneratedNetworkCode {
    public static Card _ReadCard_None(UnityEngine.Networking.NetworkReader reader) {
        Card value = new Card();
        // The value is packed, so small numbers take fewer bytes, while the suit is a fixed
        // four-byte int.
        value.value = (int)reader.ReadPackedUInt32();
        value.suit = (Suit)reader.ReadInt32();
        return value;
    }
    public static Card[] _ReadArrayCard_None(UnityEngine.Networking.NetworkReader reader) {
        ushort count = reader.ReadUInt16();
        // A zero count yields an empty array, so a null array passed to the writer reads back as
        // empty, not null.
        if (count == 0) return new Card[0];
        Card[] value = new Card[count];
        for (ushort i = 0; i < count; i++) {
            value[i] = _ReadCard_None(reader);
        }
        return value;
    }
    public static Deck _ReadDeck_None(UnityEngine.Networking.NetworkReader reader) {
        Deck value = new Deck();
        value.cards = _ReadArrayCard_None(reader);
        value.identifier = reader.ReadString();
        return value;
    }
    public static void _WriteCard_None(UnityEngine.Networking.NetworkWriter writer, Card value) {
        writer.WritePackedUInt32((uint)value.value);
        writer.Write((int)value.suit);
    }
    public static void _WriteArrayCard_None(UnityEngine.Networking.NetworkWriter writer, Card[] value) {
        // The count is cast to ushort, so a length above 65535 wraps and only that many elements
        // are written; for example, 65537 writes one.
        if (value == null) { writer.Write((ushort)0); return; }
        ushort count = (ushort)value.Length;
        writer.Write((ushort)count);
        for (ushort i = 0; i < count; i++) {
            _WriteCard_None(writer, value[i]);
        }
    }
    public static void _WriteDeck_None(UnityEngine.Networking.NetworkWriter writer, Deck value) {
        _WriteArrayCard_None(writer, value.cards);
        writer.Write(value.identifier);
    }
    public static Coordinate _ReadCoordinate_None(UnityEngine.Networking.NetworkReader reader) {
        Coordinate value = new Coordinate();
        // Negative coordinates survive the round trip, as the int-to-uint casts on both sides
        // cancel out, though they take the largest packed size.
        value.x = (int)reader.ReadPackedUInt32();
        value.y = (int)reader.ReadPackedUInt32();
        return value;
    }
    public static Coordinate[] _ReadArrayCoordinate_None(UnityEngine.Networking.NetworkReader reader) {
        ushort count = reader.ReadUInt16();
        if (count == 0) return new Coordinate[0];
        Coordinate[] value = new Coordinate[count];
        for (ushort i = 0; i < count; i++) {
            value[i] = _ReadCoordinate_None(reader);
        }
        return value;
    }
    public static void _WriteCoordinate_None(UnityEngine.Networking.NetworkWriter writer, Coordinate value) {
        writer.WritePackedUInt32((uint)value.x);
        writer.WritePackedUInt32((uint)value.y);
    }
    public static void _WriteArrayCoordinate_None(UnityEngine.Networking.NetworkWriter writer, Coordinate[] value) {
        if (value == null) { writer.Write((ushort)0); return; }
        ushort count = (ushort)value.Length;
        writer.Write((ushort)count);
        for (ushort i = 0; i < count; i++) {
            _WriteCoordinate_None(writer, value[i]);
        }
    }
    /// <summary>
    /// Writes exactly the format of _WriteArrayCoordinate_None, so _ReadArrayCoordinate_None reads
    /// its output.
    /// </summary>
    public static void WriteCoordinateArray(UnityEngine.Networking.NetworkWriter writer, Coordinate[] value) {
        if (value == null) { writer.Write((ushort)0); return; }
        ushort count = (ushort)value.Length;
        writer.Write((ushort)count);
        for (ushort i = 0; i < count; i++) {
            _WriteCoordinate_None(writer, value[i]);
        }
    }
}
}
