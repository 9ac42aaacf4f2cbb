/*
 * Lists device vendors, with None as 0, the default for an unset field.
 */
namespace AbpiMdApp.Connectivity.Models
{
    public enum Vendor
    {
        None = 0,
        Mesi = 1,
        Medi = 2
    }
}
