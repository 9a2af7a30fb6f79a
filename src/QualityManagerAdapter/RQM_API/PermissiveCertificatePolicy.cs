/*
 * Hooks a process-wide server certificate check into ServicePointManager; Enact stores a subject
 * filter in a new instance and the static field keeps that instance referenced. A certificate
 * passes only when the platform reported no SSL policy errors and the subject filter allows it.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    //=========================================================
    //  Implements a limited certificate policy that only accepts valid certificates,
    //  optionally limited to a specific subject name
    //=========================================================
    public class PermissiveCertificatePolicy
    {
        private static PermissiveCertificatePolicy currentPolicy;
        private string subjectName = "";

        private PermissiveCertificatePolicy(string subjectName)
        {
            this.subjectName = subjectName;
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(this.RemoteCertValidate);
        }

        public static void Enact(string subjectName)
        {
            currentPolicy = new PermissiveCertificatePolicy(subjectName);
        }

        private bool RemoteCertValidate(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            if (error != SslPolicyErrors.None)
            {
                return false;
            }
            // An empty filter accepts any error-free certificate; otherwise Subject must match
            // with an ordinal, case-sensitive compare, so "CN=host" fails against "CN=Host".
            if (subjectName == "" || (cert != null && cert.Subject == subjectName))
            {
                return true; // Good certificate.
            }
            return false;
        }
    }
}
