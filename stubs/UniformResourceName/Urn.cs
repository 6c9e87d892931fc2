// Stand-in for the maker's UniformResourceName library (not served by any registry): a URN made
// from its urn:<nid>:<nss> text.
namespace UniformResourceName;

public sealed class Urn
{
    private readonly string _value;

    public Urn(string value)
    {
        var parts = value.Split(':', 3);
        if (parts.Length != 3 || !parts[0].Equals("urn", StringComparison.OrdinalIgnoreCase)
                              || parts[1].Length == 0 || parts[2].Length == 0)
            throw new FormatException($"'{value}' is not a URN of the form urn:<nid>:<nss>.");
        _value = value;
    }

    public override string ToString() => _value;
}
