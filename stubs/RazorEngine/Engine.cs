// Stands in for RazorEngine's Engine and Language (the RazorEngine package is not served).
namespace RazorEngine
{
    public static class Engine
    {
        public static Templating.IRazorEngineService Razor { get; set; }
    }

    public enum Language
    {
        CSharp,
        VisualBasic
    }
}
