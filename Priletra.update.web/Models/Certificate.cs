/*
 * Carries a certificate's fingerprint, DNS name, alternative DNS name, name and validity flag.
 */
namespace Priletra.update.web.Models
{
    public class Certificate
    {        
        public string Fingerprint { get; set; }
        
        public string Dns { get; set; }

        public string DnsAlt { get; set; }

        public string Name { get; set; }

        public bool Valid { get; set; }
    }
}
