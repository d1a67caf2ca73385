// Stand-in for CielaSpike (Thread Ninja): 003 only names the namespace in a using, so it holds one empty type.
namespace CielaSpike
{
    public static class Ninja { }
}
