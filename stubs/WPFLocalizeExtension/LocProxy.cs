// Stand-in for WPFLocalizeExtension (not served): the proxy that views declare as a keyed resource; no view sets or reads a member of it.
namespace WPFLocalizeExtension.Deprecated.Engine
{
    public class LocProxy
    {
    }
}
