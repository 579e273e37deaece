/*
 * A network message holding one version string, which Deserialize reads back exactly as Serialize
 * wrote it.
 */
using UnityEngine.Networking;

public class VersionCheckMessage : MessageBase
{
    public string version;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(version);
    }

    public override void Deserialize(NetworkReader reader)
    {
        version = reader.ReadString();
    }
}
