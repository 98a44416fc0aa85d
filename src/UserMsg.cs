/*
 * Network message carrying one string; Deserialize reads fields in the same order Serialize writes
 * them.
 */
using UnityEngine;
using UnityEngine.Networking;

public class UserMsg : MessageBase
{
    public string message;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(message);
    }

    public override void Deserialize(NetworkReader reader)
    {
        message = reader.ReadString();
    }
}
