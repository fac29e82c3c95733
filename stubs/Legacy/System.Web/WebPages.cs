// Stands in for classic ASP.NET Web Pages' System.Web.WebPages.StringExtensions (IsEmpty), not on net10.
namespace System.Web.WebPages
{
    public static class StringExtensions
    {
        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
