/*
 * Plain data shapes that ServerViewModel fills from its server list and serializes to JSON: a
 * Customers wrapper holds Customer entries, each with its own list of Domain names.
 */
namespace DorneVel.Plugins.HetznerServer.ViewModels
{
    public class Domain
    {
        public string DomainName { get; set; } = string.Empty;
    }

    public class Customer
    {
        public string Ip4 { get; set; } = string.Empty;
        public string ApiKey { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public List<Domain> Domains { get; set; } = new();
    }

    public class Customers
    {
        public List<Customer> Data { get; set; } = new();
    }
}
