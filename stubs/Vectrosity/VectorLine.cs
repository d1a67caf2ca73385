// Stand-in for Vectrosity: 003 only names the namespace in a using, so it holds the line type, empty.
namespace Vectrosity
{
    public class VectorLine { }
}
