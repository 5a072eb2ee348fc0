// Stands in for RazorEngine.Text: IEncodedString, HtmlEncodedString and IEncodedStringFactory.
using System.Net;

namespace RazorEngine.Text
{
    public interface IEncodedString
    {
        string ToEncodedString();
    }

    public interface IEncodedStringFactory
    {
        IEncodedString CreateEncodedString(string Value);
        IEncodedString CreateEncodedString(object Value);
    }

    public class HtmlEncodedString : IEncodedString
    {
        private readonly string Value;

        public HtmlEncodedString(string Value)
        {
            this.Value = Value;
        }

        public string ToEncodedString()
        {
            return WebUtility.HtmlEncode(Value);
        }
    }
}
