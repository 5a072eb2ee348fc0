// Stands in for RazorEngine.Configuration.TemplateServiceConfiguration.
using System;
using RazorEngine.Templating;
using RazorEngine.Text;

namespace RazorEngine.Configuration
{
    public class TemplateServiceConfiguration
    {
        public Language Language { get; set; }
        /// <summary>
        /// Null by default here, unlike RazorEngine's HTML-encoding default.
        /// </summary>
        public IEncodedStringFactory EncodedStringFactory { get; set; }
        public bool Debug { get; set; }
        public Type BaseTemplateType { get; set; }
        public ITemplateManager TemplateManager { get; set; }
    }
}
