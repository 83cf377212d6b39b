/*
 * Holds a domain name and derives an HTTPS link from its lowercased form.
 */
namespace DorneVel.Plugins.HetznerServer.Models;

public class Domain
{
    public Domain(string name)
    {
        Name = name;
    }

    public string Name { get; set; }

    public string LinkDomain => "https://" + Name.ToLower();
}
