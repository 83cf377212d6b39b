/*
 * Bundles a server id with its API key and billing identifiers; the primary constructor seeds each
 * settable property.
 */
namespace DorneVel.Plugins.HetznerServer.Models;

public class ServerSetting(long serverId, string valriviaApiKey, string fastBillId, string fastBillNr)
{
    public long ServerId { get; set; } = serverId;

    public string ValriviaApiKey { get; set; } = valriviaApiKey;

    public string FastBillId { get; set; } = fastBillId;
    
    public string FastBillNr { get; set; } = fastBillNr;
}
