/*
 * A network message carrying one integer ship choice, sent as a packed unsigned 32-bit value and
 * cast back on read.
 */
using UnityEngine.Networking;

public class ShipSelectionMessage : MessageBase
{
    public int shipSelection;

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)shipSelection);
    }

    public override void Deserialize(NetworkReader reader)
    {
        shipSelection = (int)reader.ReadPackedUInt32();
    }
}
