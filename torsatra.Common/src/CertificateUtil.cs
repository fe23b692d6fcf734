/*
 * Decides whether an X.509 certificate is accepted. The leaf must be unexpired and not
 * self-issued, a chain must build to at least one issuer, and the thumbprint of the chain's last
 * element must match one of the caller's thumbprints. CheckCert copies a certificate's details
 * into a CertificateInfo and logs them, and VerifyCert calls it for the leaf and again for every
 * chain element. The first failing check returns false with a short reason in verifyMsg, while
 * fuller details go to the setup log.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

namespace torsatra.Common.Util
{
    using SOLDERALog;
    using System.Security.Cryptography;

    /// <summary>
    /// certification verify helper
    /// </summary>
    public sealed class CertificateUtil
    {
        /// <summary>
        /// Copies subject, issuer, expiry, trimmed thumbprint, signature algorithm and the result
        /// of X509Certificate2.Verify into a new CertificateInfo, and logs them as one multi-line
        /// entry. CanVerify is only reported and does not affect VerifyCert's decision.
        /// </summary>
        private static CertificateInfo CheckCert(X509Certificate2 certificate2)
        {
            CertificateInfo certInfo = new CertificateInfo();
            certInfo.Subject = certificate2.Subject;
            certInfo.Issuer = certificate2.Issuer;
            certInfo.ExpiryDate = certificate2.NotAfter;
            certInfo.Thumbprint = certificate2.Thumbprint.Trim();
            certInfo.CanVerify = certificate2.Verify();
            certInfo.SignatureAlgorithm = certificate2.SignatureAlgorithm.FriendlyName;

            StringBuilder certLog = new StringBuilder(1024);
            certLog.AppendLine($"Issuer: [{certInfo.Issuer}]");
            certLog.AppendLine($"Subject: [{certInfo.Subject}]. Is self signed certificate? [{certInfo.isSelfSigned}]");
            certLog.AppendLine($"Thumbprint: [{certInfo.Thumbprint}]");
            certLog.AppendLine($"Expiry Date: [{certInfo.ExpiryDate}]. Has expired? [{certInfo.IsExpire}]");
            certLog.AppendLine($"Signature Algorithm: [{certInfo.SignatureAlgorithm}]");
            certLog.Append($"Can verify? [{certInfo.CanVerify}]");
            SOLDERALogger.SETUP.InfoFormat("{0}",certLog.ToString());

            return certInfo;
        }

        public static bool VerifyCert(X509Certificate2 certificate2, List<string> thumbprints, out string verifyMsg)
        {
            SOLDERALogger.SETUP.InfoFormat("Verifying the certificate...");
            // thumbprints must be non-null, because string.Join throws on a null list.
            SOLDERALogger.SETUP.InfoFormat("The specified thumbprints: [{0}]", string.Join(",", thumbprints));
            verifyMsg = "";
            var certInfo = CheckCert(certificate2);
            if (certInfo.IsExpire)
            {
                verifyMsg = "The certificate has expired.";
                SOLDERALogger.SETUP.Error(verifyMsg);
                return false;
            }
            // Self-issued means the issuer and subject strings are exactly equal. This is checked
            // only on the certificate passed in, not on the chain elements.
            if (certInfo.isSelfSigned)
            {
                verifyMsg = "This is a self issued certificate.";
                SOLDERALogger.SETUP.Error(verifyMsg);
                return false;
            }

            var chain = new X509Chain();
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
            // Revocation is not consulted while the chain is built.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            bool isOk = chain.Build(certificate2);

            // unable to verify subject certificate
            if (!isOk)
            {
                var chainErrors = chain.ChainStatus.Select(x => $"{x.StatusInformation.Trim()} ({x.Status})").ToArray();
                // A failed build with no status entries does not return here and falls through to
                // the checks below.
                if (chainErrors != null && chainErrors.Length > 0)
                {
                    verifyMsg = "Trust chain did not complete to the known authority anchor.";
                    var errLog = string.Join("; ", chainErrors);
                    SOLDERALogger.SETUP.Error($"Trust chain did not complete to the known authority anchor: [{errLog}]");
                    return false;
                }
            }

            var chainCount = chain.ChainElements.Count;
            SOLDERALogger.SETUP.InfoFormat($"The certificate chain count: [{chainCount}]");
            // A chain holding only the certificate itself means no issuer was found, so there is
            // no separate root to compare.
            if(chain.ChainElements.Count == 1)
            {
                verifyMsg = "No found the certificate chain.";
                SOLDERALogger.SETUP.Error(verifyMsg);
                return false;
            }

            var thbCount = thumbprints.Count;
            SOLDERALogger.SETUP.InfoFormat($"The specified thumbprints count: [{thbCount}]");
            string rootCertThumbprint = "";
            // Walks from the leaf at element 0 to the last element and logs each one. Only the
            // last element's thumbprint is kept as the root to match.
            for (int index = 0; index < chainCount; index++)
            {
                var cert = chain.ChainElements[index].Certificate;
                SOLDERALogger.SETUP.InfoFormat($"Checking the certificate chain: [{index + 1}/{chainCount}]...");
                var itemCert = CheckCert(cert);
                if(index == chainCount - 1)
                {
                    rootCertThumbprint = itemCert.Thumbprint;
                    SOLDERALogger.SETUP.InfoFormat($"This is the Root CA: [{rootCertThumbprint}]");
                }
            }

            int inx = 1;
            bool isAccept = false;
            // The comparison ignores case but not spaces, and inx counts from 1. With thumbprints
            // [A, B] and a root equal to b, the message names CA certificate#2. An empty list
            // never matches.
            foreach (var thb in thumbprints)
            {
                if(thb.Equals(rootCertThumbprint, StringComparison.OrdinalIgnoreCase))
                {
                    isAccept = true;
                    verifyMsg = $"Your certificate tested successfully with CA certificate#{inx}";
                    SOLDERALogger.SETUP.InfoFormat($"Certificate tested successfully with CA certificate#[Thumbprint {inx}]");
                    break;
                }
                inx++;
            }

            if(!isAccept)
            {
                // verifyMsg carries the rejected root thumbprint. Unlike the earlier failures,
                // this one is not written to the error log.
                verifyMsg = $"No root certificate thumbprint [{rootCertThumbprint}] in the specified thumbprints.";
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Snapshot of a certificate's details, used by CertificateUtil for logging and for the expiry
    /// and self-issued checks.
    /// </summary>
    public class CertificateInfo
    {
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string Thumbprint { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string SignatureAlgorithm { get; set; }
        public bool CanVerify { get; set; }

        public bool isSelfSigned { get { return Issuer == Subject; } }

        /// <summary>
        /// Compares the current local time with ExpiryDate, so a certificate counts as expired from
        /// the exact expiry moment onward.
        /// </summary>
        public bool IsExpire { get { return DateTime.Now >= ExpiryDate; } }
    }


}
