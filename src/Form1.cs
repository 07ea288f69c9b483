/*
 * Checks one certificate against an issuing CA, an embedded root and an OCSP responder, reporting
 * each outcome in a message box. The certificate is pasted into tbCert or loaded into it by
 * btnOpenCertFile_Click. btnQueryOCSP_Click then reads it as Base64 or PEM text. It loads the
 * issuing CA from a ca-cert folder under appBaseDir, chosen by the user certificate's issuer
 * common name, and picks one of the embedded roots by the CA's issuer common name. The chain links
 * and signatures are checked, then the validity period. Only after all of these pass does it POST
 * an OCSP request to the address in tbOCSPUrl and check the signed answer.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Pkix;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Utilities.Date;
using Org.BouncyCastle.Ocsp;
using OcspRespGenerator = Org.BouncyCastle.Ocsp.OCSPRespGenerator;
using System.Security.Cryptography;
using Org.BouncyCastle.Security.Certificates;

namespace melridex
{
    public partial class Form1 : Form
    {
		/// <summary>
		/// Holds the raw bytes of the last file opened by btnOpenCertFile_Click; the query path
		/// reads tbCert instead of this field.
		/// </summary>
		private byte[] cert_data = null; 	// 证书数据
		/// <summary>
		/// btnOpenCertFile_Click sets this to 1 when it Base64-encodes a binary file into tbCert;
		/// no code in this class sets it back to 0.
		/// </summary>
		private int cert_fmt = 0;			// 证书格式 0:DER/BASE64 1:BASE64
		/// <summary>
		/// Set once in the constructor and used by readIssuerCertFile to build the ca-cert folder
		/// path.
		/// </summary>
		string appBaseDir = null;			// 程序路径
		/// <summary>
		/// Base64 text of an embedded root certificate, parsed by getRootCert each time a CA
		/// certificate's issuer common name equals "ROOTCA".
		/// </summary>
		string ROOTCA =  "MIIBszCCAVegAwIBAgIIaeL+wBcKxnswDAYIKoEcz1UBg3UFADAuMQswCQYDVQQGEwJDTjEOMAwGA1UECgwFTlJDQUMxDzANBgNVBAMMBlJPT1RDQTAeFw0xMjA3MTQwMzExNTlaFw00MjA3MDcwMzExNTlaMC4xCzAJBgNVBAYTAkNOMQ4wDAYDVQQKDAVOUkNBQzEPMA0GA1UEAwwGUk9PVENBMFkwEwYHKoZIzj0CAQYIKoEcz1UBgi0DQgAEMPCca6pmgcchsTf2UnBeL9rtp4nw+itk1Kzrmbnqo05lUwkwlWK+4OIrtFdAqnRTV7Q9v1htkv42TsIutzd126NdMFswHwYDVR0jBBgwFoAUTDKxl9kzG8SmBcHG5YtiW/CXdlgwDAYDVR0TBAUwAwEB/zALBgNVHQ8EBAMCAQYwHQYDVR0OBBYEFEwysZfZMxvEpgXBxuWLYlvwl3ZYMAwGCCqBHM9VAYN1BQADSAAwRQIgG1bSLeOXp3oB8H7b53W+CKOPl2PknmWEq/lMhtn25HkCIQDaHDgWxWFtnCrBjH16/W3Ezn7/U/Vjo5xIpDoiVhsLwg==";																		
		/// <summary>
		/// Embedded root selected by getRootCert for the issuer common name "OBVAVAN Root CA".
		/// </summary>
		string OBVAVANRootCA =  "MIIDGjCCAoOgAwIBAgIIQAEYnQAAAMMwDQYJKoZIhvcNAQEFBQAwgcQxDTALBgNVBAYeBABDAE4xGzAZBgNVBAgeEgBHAHUAYQBuAGcAZABvAG4AZzEbMBkGA1UEBx4SAEcAdQBhAG4AZwB6AGgAbwB1MT0wOwYDVQQKHjQARwBEAEMAQQAgAEMAZQByAHQAaQBmAGkAYwBhAHQAZQAgAEEAdQB0AGgAbwByAGkAdAB5MRcwFQYDVQQLHg4AUgBvAG8AdAAgAEMAQTEhMB8GA1UEAx4YAEcARABDAEEAIABSAG8AbwB0ACAAQwBBMB4XDTA0MDExMTA5MzQyMloXDTI0MTIxMDE2MDAwMFowgcQxDTALBgNVBAYeBABDAE4xGzAZBgNVBAgeEgBHAHUAYQBuAGcAZABvAG4AZzEbMBkGA1UEBx4SAEcAdQBhAG4AZwB6AGgAbwB1MT0wOwYDVQQKHjQARwBEAEMAQQAgAEMAZQByAHQAaQBmAGkAYwBhAHQAZQAgAEEAdQB0AGgAbwByAGkAdAB5MRcwFQYDVQQLHg4AUgBvAG8AdAAgAEMAQTEhMB8GA1UEAx4YAEcARABDAEEAIABSAG8AbwB0ACAAQwBBMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDljXLMJvgGkOV8VCOA0mbiAdcGyjJxdjaJia9fj9lzSrOwbDkumzsGSS9QlVOhTo6CDvxUMVFwsssf23bjyao7cSFkIJRTeQDe96XOCnfvS+8BzGcm7MtiVyibpnA7GAW43f6w9hPfgsBTMjMYedRsOQ+/6t/jux5pXudGRGEJbwIDAQABoxMwETAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBBQUAA4GBAHMzFOR8oDny2uDjOhwf76a7PWPYsR5UwmmuAByDPYl3av7bNvYCCqj2s7qKBoxK+leaizCn930NIrQpuudaAtYPpQ56wVDoUiNZc+koZFZUXx/KiwKtJDsxlJKloffzAaAJCQLh9FpxbaIDBGVKSrHIkCXTkOAv06rr94Dj5cjv";
		/// <summary>
		/// Embedded root selected by getRootCert for the issuer common name "OBVAVAN ROOT CA1".
		/// </summary>
		string OBVAVANRootCA1=  "MIIFhDCCA2ygAwIBAgILatn6sVawOQwDQYJKoZIhvcNAQELBQAwYDELMAkGA1UEBhMCQ04xOTA3BgNVBAoMMEdsb2JhbCBEaWdpdGFsIEN5YmVyc2VjdXJpdHkgQXV0aG9yaXR5IENvLiwgTHRkLjEWMBQGA1UEAwwNR0RDQSBST09UIENBMTAeFw0xNzA2MTEwMjM4MDdaFw00MDEyMzExNTU5NTlaMGAxCzAJBgNVBAYTAkNOMTkwNwYDVQQKDDBHbG9iYWwgRGlnaXRhbCBDeWJlcnNlY3VyaXR5IEF1dGhvcml0eSBDby4sIEx0ZC4xFjAUBgNVBAMMDUdEQ0EgUk9PVCBDQTEwggIiMA0GCSqGSIb3DQEBAQUAA4ICDwAwggIKAoICAQCp94/vAI8pCXVZaklbOzgXqGJT/sGhYWBj5Gng1uEk2h9taXsOZ2+p4SpX6mD+o328btgeW1XO22INZfXw3XzPJBIBWX+JgXPGSBqUlQQCb0sHkxu85f/zgXCorOGmUQ1spG+STPn1uOzw/txeTCveB88crh8tSYWgp6TNrtq21vzXNfTzQALleGezMZzcN8kLjAlxPDafi4nPtws3dFfAw0YsTzk2NaWwtDSZSP3QtPdzSgAweUtG53LKwwf9Cq9mpLqiqXrwKIziUyLbuRiaFnTvy3ujf4P1FaGQr63fKtOWtEolkWskqlP9ORjHMyXKwK+qWsLMQJh4jcQTZJsMTUNeZhIRd1Xby6+Vya3XurImAjm51WAkoA/eENA0NgfZJuB7kqjaLyVgY0UnrsRBbiQ3JG7JKlemixParsxGTdQZc/UPAAqdwPCwxfM9VIM7pud8aBhdXAI4oXYv5/s15ml39nHqQhxsfYj52KGJgAlKlNBIIr8+goOV94qtRC7drzF23fv5Aksumr5TVRHPeLj4nUU+R2H+DSqbxzHuEWeARrSvuvCyXHbOlRV5Y6rJuDyUA1YoiCGZv4vjv/jotx0y2C+YcziiRNpwk2g0UxC+rZdLHaj0Z5Qu9Gn6aN/L4CCFJBDWfqnJ+v7MvsCHvJ66TsLEOFs3FkP0fGIo4QIDAQABo0IwQDAdBgNVHQ4EFgQUvFm6wKzRW6W6ry8glX5hsF4AxCwwDwYDVR0TAQH/BAUwAwEB/zAOBgNVHQ8BAf8EBAMCAQYwDQYJKoZIhvcNAQELBQADggIBACKo4QAjIDLnznJ5szOC/3ck5qhxrkeomF21TwDOwmJpeITVref4TihsD3qr/d0A+ebQR7Utr+5VQLoDFni/GgktxAVnb6y3IGkyMeR49WpspumNskd/7dJVeRWWbo+9bJ0lnz8Ag7JBr72H01vaJgg7F/hPyt6YsP90E9MWOdv34+wN/fjMOozGUbSVmMKDHWeIpVcKs1U3Ej33CLzJtCdILCCFKjGo98/mLM/U5IOCJaKtFmUjBhl4h+7gaxt/r1lFkMP/e6/s3M5UVKMHjQEvyoR2f0oo0q2ZKO9DGvPReQXQ3zgqrQdBfslV2DaSiAP20l+9CL8uoKqc3TLiKXGhwqJfArALAiLWXWeck7otk3sMLxgEccCAG7GDuJGlDwtHwEJIT/ayDwtVVmYs3kIUQNsLay9tBjCHT4CTIqzFmVjeo5nsHQksitN3t1R4maOZ+wGlwC0ELAmsB4Ybt5kTGKQZhmnGjSNJzfEO+m5RNm32Wq/fwX87+wTjtuXAJ4INXD6vyF8SVFni7dGnSBvu21GSrhPe4Dx3K9shgmnBkYY/IeOOuzVN6W8aWQ+QXRlxiayZYmfIEt5eVC/x4O6BxBWD4OEQWiuQTpFGjZrS4lv6DjozO0qDmP2HllN/OATZYHRAu47XeD7ZTwHfQqRQL3G7MUxcHtwTzFUX7WUI";
		/// <summary>
		/// Embedded root selected by getRootCert for the issuer common name "GZCA ROOT CA".
		/// </summary>
		string GZCAROOTCA = "MIIDmjCCAoKgAwIBAgIPBwAAIBQDKAEAUxOGKJRpMA0GCSqGSIb3DQEBBQUAMFcxCzAJBgNVBAYTAkNOMTEwLwYDVQQKDChHVUlaSE9VIEVMRUNUUk9OSUMgQ0VSVElGSUNBVEVTIENPLixMVEQuMRUwEwYDVQQDDAxHWkNBIFJPT1QgQ0EwHhcNMTQwMzI3MTYwMDAwWhcNMzcwMzI3MTYwMDAwWjBXMQswCQYDVQQGEwJDTjExMC8GA1UECgwoR1VJWkhPVSBFTEVDVFJPTklDIENFUlRJRklDQVRFUyBDTy4sTFRELjEVMBMGA1UEAwwMR1pDQSBST09UIENBMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAvl/DitV7xIO0ohXlO98tKqzjpW/7nJ/4cJ4sltJMSxxsf234Pwcakb5d1qcNfKA98inY/65r3GYJ5ZOHtSY5KBz6wbl2BJLVb/FQaGgEl35zwZqTXHCwxsGRJYo7DsxiDKiH3Wl6I4f3qPcYhMK8M6w5LToorXX4jMjgYFyOpnRqDN/l7zdPpPig7j5f8asDJBissFaWH/+ijuo0hH4uY4qePHxCfzig7YQE4ADhYFaccGkk5y9q7bMt7URaQn9mijEk6D9tM+J0LB8Yoi1kRg4w/x/N4I1/tdsTaJ2tclF8kiseARucPWLCmxBcV+FdnJ3vS9HM2y2gHAbVQQLIJQIDAQABo2MwYTAfBgNVHSMEGDAWgBSzjSAuTmzhEi1AsPgPh1COLLmpQzAdBgNVHQ4EFgQUs40gLk5s4RItQLD4D4dQjiy5qUMwDwYDVR0TAQH/BAUwAwEB/zAOBgNVHQ8BAf8EBAMCAQYwDQYJKoZIhvcNAQEFBQADggEBABuOgc6rOG93gYkAXnjh2XaHnZeDYZFfDTlJvAM6R8Us16faNZVMukHmERg+bfjDPrnqkZOC704BrKpK1fo49HWZii8Bv1SwxCMTW1QTept375BqlvoR5GJ6Z3rEnhFxM7XEYs3dZrr6Zw8xHF83bZT2cWFAgMB2/wbnFdRDrONs8AxLykKW2OgsJv7LDj3qL3b0B7mKFsuSN3ZwUgt0cOhWjPRB2XT2sB9rdKwRyC4S2OKVWxsZqTQY7KDcNLJpqgkLovkxBgGExRy/gPHCo2OOtCXolEdp6pSv5cWDImZYQEkANEdE7qYLhMfe9NMkdziukhOArE4us0AQ/P3BCRQ=";

		public Form1()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			// The application base directory normally ends in a path separator, which
			// readIssuerCertFile relies on when it appends "ca-cert\" directly.
			appBaseDir = AppDomain.CurrentDomain.BaseDirectory;
		}
		
		/// <summary>
		/// Returns true only when both arrays are non-null, equally long and give the same Base64
		/// text. For example, {1,2} gives "AQI=" and {1,3} gives "AQM=", so those two are unequal.
		/// </summary>
		private bool BytesCompare_Base64(byte[] b1, byte[] b2) 
		{
            if ((b1 == null) ||
                (b2 == null))
            {
                return false;
            }
			// The length check returns early, so equal-length arrays are the only ones that get
			// encoded.
			if (b1.Length != b2.Length)
			{
				return false;
			}
            // Base64 encoding maps bytes one-to-one, so equal strings mean equal bytes; the false
            // argument makes the comparison case-sensitive, which Base64 needs.
            if (0!=string.Compare(Convert.ToBase64String(b1),Convert.ToBase64String(b2),false))
            {
                return false;
            }
            return true;
        }

        // 验证证书链
        private bool valicateCertChain(X509Certificate userCert, X509Certificate caCert,X509Certificate rootCert) 
        {
        	//验证证书链
        	AuthorityKeyIdentifier aki =AuthorityKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(userCert.CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.AuthorityKeyIdentifier).Value ));
        	// The CA's own authority key identifier is what links it upward to the root.
        	AuthorityKeyIdentifier aki1 =AuthorityKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(caCert.CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.AuthorityKeyIdentifier).Value ));
        	// The user certificate's authority key identifier must equal this subject key
        	// identifier of the CA.
        	SubjectKeyIdentifier ski = SubjectKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(caCert.CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.SubjectKeyIdentifier).Value ));
        	// The root's subject key identifier is matched against the CA's authority key
        	// identifier on the next checks.
        	SubjectKeyIdentifier ski1 =SubjectKeyIdentifier.GetInstance( X509ExtensionUtilities.FromExtensionValue(rootCert.CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.SubjectKeyIdentifier).Value ));
        	
        	// Both key-identifier links are checked before any signature work, so a certificate
        	// from another CA is rejected cheaply.
        	if (!BytesCompare_Base64(aki.GetKeyIdentifier(),ski.GetKeyIdentifier()))
        		return false;
        	if (!BytesCompare_Base64(aki1.GetKeyIdentifier(),ski1.GetKeyIdentifier()))
        		return false;
        	
        	// 验证签名
        	try
        	{
        		// Verify throws when the signature does not match the given key, so reaching the
        		// next line means the CA signed the user certificate.
        		userCert.Verify(caCert.GetPublicKey());
        		// The CA certificate must in turn be signed by the root's key.
        		caCert.Verify(rootCert.GetPublicKey());
        	}
        	catch (Exception)
        	{
        		// Any signature failure is reported to the caller as a broken chain rather than as
        		// an error.
        		return false;
        	}
        	
        	return true;
        }

        // 验证OCSP响应签名（由颁发CA或其授权的OCSP签名证书签发）
        private bool verifyOcspResponse(BasicOcspResp resp, X509Certificate caCert)
        {
        	// First case: the response is signed directly with the issuing CA's key.
        	try
        	{
        		if (resp.Verify(caCert.GetPublicKey()))
        			return true;
        	}
        	catch (Exception)
        	{
        	}
        	// Second case: the responder includes its own certificates. These are only present
        	// when the direct check fails or throws.
        	X509Certificate[] certs = resp.GetCerts();
        	if (certs == null)
        		return false;
        	// A responder certificate is accepted only if the CA signed it, it carries the
        	// OCSP-signing extended key usage, it is currently valid and its key verifies the
        	// response. Any throw skips to the next certificate.
        	foreach (X509Certificate responderCert in certs)
        	{
        		try
        		{
        			responderCert.Verify(caCert.GetPublicKey());
        			IList eku = responderCert.GetExtendedKeyUsage();
        			// Certificates without this key usage are skipped, so an ordinary certificate
        			// issued by the same CA cannot vouch for a response.
        			if (eku == null || !eku.Contains(KeyPurposeID.IdKPOcspSigning.Id))
        				continue;
        			responderCert.CheckValidity();
        			if (resp.Verify(responderCert.GetPublicKey()))
        				return true;
        		}
        		catch (Exception)
        		{
        		}
        	}
        	// No key verified the response, either because none was embedded or because every
        	// candidate failed.
        	return false;
        }
        // 构建证书链并验证证书链
        private bool valicateCertChain1(X509Certificate userCert, X509Certificate caCert,X509Certificate rootCert) 
        {
            // 构建证书链
            try
            {
            	// make certificates and CRLs retrievable for path building
                IList certList = new ArrayList();
                
                // This collection is only a lookup store for the validator; the path to validate
                // is built separately below.
                certList.Add(rootCert);
                certList.Add(caCert);
                certList.Add(userCert);
				IX509Store store = X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certList));
            	
            	// validate certPath against a variety of options
            	DateTime validDate = DateTime.UtcNow;  
            	
            	// The order of this list is the order PkixCertPath receives the certificates in.
            	IList list = new ArrayList();
            	list.Add(rootCert);
            	list.Add(userCert);
            	list.Add(caCert);
            	PkixCertPath certPath = new PkixCertPath(list);
            	
				// The root is the only trust anchor, so validation succeeds only if the path ends
				// at this certificate.
				ISet trust = new HashSet();
				trust.Add(new TrustAnchor(rootCert, null));
            	PkixCertPathValidator validator = new PkixCertPathValidator();
            	PkixParameters pkixParams = new PkixParameters(trust) ;
            	pkixParams.AddStore(store);
            	// Revocation is not checked here; in this class, status checking is done over OCSP
            	// in btnQueryOCSP_Click.
            	pkixParams.IsRevocationEnabled = false;
            	pkixParams.IsExplicitPolicyRequired = false;
            	pkixParams.IsPolicyQualifiersRejected = false;
            	pkixParams.IsPolicyMappingInhibited = false;
            	pkixParams.IsAnyPolicyInhibited = false;
            	// Validity is judged at the current UTC time.
            	pkixParams.Date = new DateTimeObject(validDate);
            	// The custom checker counts how many certificates the validator passes to it.
            	MyChecker checker = new MyChecker();
            	pkixParams.AddCertPathChecker(checker);

            	// Validate throws on any failure, which the catch below shows in a message box
            	// before returning false.
            	PkixCertPathValidatorResult result = validator.Validate(certPath, pkixParams);
            	AsymmetricKeyParameter subjectPublicKey = result.SubjectPublicKey;

            	// The method returns false unless the checker reports exactly two calls.
            	if (checker.GetCount() != 2)
            	{
            	   MessageBox.Show("checker not evaluated for each certificate！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
            	   return false;
            	}

            	// The key the validator ends on must be the user certificate's key.
            	if (!subjectPublicKey.Equals(userCert.GetPublicKey()))
            	{
            	   MessageBox.Show("wrong public key returned！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
            	   return false;
            	}

            	// check trust anchor was the one used
            	if (result.TrustAnchor.TrustedCert.Equals(rootCert)) {
      				// Success also requires that the anchor the validator used is the embedded
      				// root that was passed in.
      				return true;
            	}
            }
            catch(Exception ex)
            {
               	MessageBox.Show(ex.ToString(),"valicateCertChain出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } 
            return false;
        }
	
        // 获取机构根证书
        private X509Certificate getRootCert(X509Certificate cert) 
        {
			// Each call parses a fresh certificate from the embedded Base64 text rather than
			// reusing a cached object.
			X509CertificateParser cp = new X509CertificateParser();
        	
        	//获取原证书的信息
        	string issuerName = cert.IssuerDN.GetValueList(X509Name.CN).OfType<string>().FirstOrDefault();
			// The CA certificate's issuer common name selects one of the embedded roots. Names
			// must match exactly and case-sensitively, so "OBVAVAN Root CA" and "OBVAVAN ROOT CA1"
			// are separate keys. Any other name returns null.
			if (issuerName.Equals("ROOTCA"))
			{
				return cp.ReadCertificate(Convert.FromBase64String(ROOTCA));
			}
			
			if (issuerName.Equals("OBVAVAN Root CA"))
			{
				return cp.ReadCertificate(Convert.FromBase64String(OBVAVANRootCA));
			}
			
			if (issuerName.Equals("OBVAVAN ROOT CA1"))
			{
				return cp.ReadCertificate(Convert.FromBase64String(OBVAVANRootCA1));
			}
			
			if (issuerName.Equals("GZCA ROOT CA"))
			{
				return cp.ReadCertificate(Convert.FromBase64String(GZCAROOTCA));
			}
			
			return null;
        }
        
        // 读取证书链
        private X509Certificate readIssuerCertFile(X509Certificate cert) 
        {
			// Looks up the issuing CA certificate on disk by the first common name in the given
			// certificate's issuer.
			X509CertificateParser cp = new X509CertificateParser();
        	//获取原证书的信息
        	string issuerName = cert.IssuerDN.GetValueList(X509Name.CN).OfType<string>().FirstOrDefault();
        	
        	// For example, with appBaseDir "C:\app\" and issuer name "Sub CA", the path becomes
        	// "C:\app\ca-cert\Sub CA.cer".
        	string certPath = string.Format("{0}ca-cert\\{1}.cer",appBaseDir,issuerName);
        	// A missing file returns null, and the caller reports this as a failure to read the CA
        	// certificate.
        	if (File.Exists(certPath) == false)
        	{
        		return null;
        	}
        	
        	// The file is read as text with the system default encoding, so it must hold Base64
        	// rather than binary DER.
        	System.IO.StreamReader fs = new System.IO.StreamReader(certPath, System.Text.Encoding.Default);
			string fileText = fs.ReadToEnd();
			fs.Close();
			// TrimStart with an empty character array removes leading white space, so a file
			// holding only white space counts as empty.
			string data = fileText.TrimStart(new char[]{});
			if (String.IsNullOrEmpty(data))
			{
				return null;
			}

        	// A non-Base64 file, such as one with PEM header lines, makes FromBase64String throw a
        	// FormatException. That exception propagates to the caller's format-error handler.
        	X509Certificate caCert = cp.ReadCertificate(Convert.FromBase64String(data));
        	if (caCert == null)
        	{
        		return null;
        	}
        	return caCert;
        }
        // 验证证书有效期
        private bool valicatePeriodOfValidity(X509Certificate userCert) 
        {
        	// CheckValidity compares the certificate's dates with the current time.
        	try
            {
           		userCert.CheckValidity();
            }
            catch(CertificateExpiredException e)
            {
               	// The expired and not-yet-valid cases get separate messages; any other exception
               	// propagates to the caller.
               	MessageBox.Show("证书已过有效期！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
               	return false;
            }
            catch(CertificateNotYetValidException e)
            {
              	MessageBox.Show("证书尚未生效！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
               	return false;
            }
			return true;
        }
        // 获取ocsp响应码状态
        private string getOcspResponseStatus(int status)
        {
			// Turns an OCSP response status code into text for the error message. Codes not
			// listed, including ones outside the known set, give an empty string.
			string message = "";
			switch(status) 
			{
				case OcspRespGenerator.Successful:
					message = "succesfull";
					break;
				case OcspRespGenerator.MalformedRequest:
					message = "malformedRequest";
					break;
				case OcspRespGenerator.InternalError:
					message = "internalError";
					break;
				// For example, a responder answering with the TryLater code makes the message read
				// "tryLater".
				case OcspRespGenerator.TryLater:
					message = "tryLater";
					break;
				case OcspRespGenerator.SigRequired:
					message = "sigRequired";
					break;
				case OcspRespGenerator.Unauthorized:
					message = "unauthorized";
					break;
			}
			return message;
        }
        /// <summary>
        /// Runs the full check in a fixed order. Each failure shows a message and returns, so later
        /// steps, including the network request, never run for a rejected certificate.
        /// </summary>
        private void btnQueryOCSP_Click(object sender, EventArgs e)
        {
           	//解析证书
			X509CertificateParser cp = new X509CertificateParser();
            string certBase64Str = null;
			// An empty box stops here, before any parsing.
			if (tbCert.Text.Length == 0)
			{
				MessageBox.Show("证书为空！","提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return ;
			}
			try
			{
			    //解析证书
			    if ((tbCert.Text.Length > 30) && (tbCert.Text.Substring(0,30).IndexOf("BEGIN") > 0))
				{
					// PEM input counts as such only when the text is over 30 characters and
					// "BEGIN" appears after index 0 in its first 30. "-----BEGIN CERTIFICATE-----"
					// qualifies because "BEGIN" is at index 5. Lines are then rejoined without the
					// header and footer.
					string[] strs = tbCert.Text.Split(new char[]{'\n','\r'});
					StringBuilder strBuilder = new StringBuilder(tbCert.Text.Length);
					foreach(string s in strs)
					{
						// Splitting on both '\n' and '\r' leaves empty strings between CR and LF.
						// The length test drops those, and the CERTIFICATE test drops the header
						// and footer lines.
						if ((s.IndexOf("CERTIFICATE") <= 0) &&
						    (s.Length >= 2 ))
						{
							strBuilder.Append(s);
						}
					}
					certBase64Str = strBuilder.ToString();
				}
				else
				{
					// Anything else is taken as plain Base64, including text from a binary file
					// that btnOpenCertFile_Click already encoded.
					certBase64Str = tbCert.Text;
				}
				
                // Invalid Base64 throws a FormatException, caught at the bottom of this method.
                X509Certificate userCert = cp.ReadCertificate(Convert.FromBase64String(certBase64Str));
                if (userCert == null)
                {
					MessageBox.Show("用户证书解析失败！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return ;
				}
				
                //读取本地文件中的颁发CA证书
                X509Certificate caCert = readIssuerCertFile(userCert);
                // The CA comes from the ca-cert folder, keyed on the user certificate's issuer
                // common name.
                if (caCert == null)
                {
					MessageBox.Show("读取/解析CA证书失败！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return ;
                }

                //读取本地文件中的根证书
                X509Certificate rootCert = getRootCert(caCert);
                // The root is chosen from the embedded set by the CA certificate's issuer common
                // name.
                if (rootCert == null)
                {
					MessageBox.Show("读取/解析ROOT证书失败！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return ;
                }
                
                //验证证书链
                if (!valicateCertChain(userCert, caCert,rootCert))
                {
					MessageBox.Show("验证证书链失败，不是GDCA签发证书！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return ;
                }
                
                // 验证证书有效期
                if (valicatePeriodOfValidity(userCert) == false)
                {
                	return ;
                }
                //请求GDCA证书...
				//生成证书验证请求
                OcspReqGenerator ocspGenerator = new OcspReqGenerator();
				// The ID hashes caCert's subject name and public key with SHA-1 and holds the user
				// serial, so the CA certificate must be the real issuer for the responder to
				// recognise it.
				CertificateID id = new CertificateID(CertificateID.HashSha1,
				                                     caCert,
				                                     userCert.SerialNumber);
				// The request carries a single certificate ID, which the answer is matched against
				// later.
				ocspGenerator.AddRequest(id);
				// The encoded request is the body of the HTTP POST below.
				byte[] ocspRequest = ocspGenerator.Generate().GetEncoded();

				//向证书服务器发送请求
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(tbOCSPUrl.Text);
				
                // OCSP over HTTP expects this content type on a POST body holding the DER request.
                req.ContentType = "application/ocsp-request";
                req.Method      = "POST";
                // ContentLength has to be set before GetRequestStream is called.
                req.ContentLength = ocspRequest.Length;
                System.IO.Stream outputStream = req.GetRequestStream();
                outputStream.Write(ocspRequest, 0, ocspRequest.Length);
                outputStream.Close();
                
                OcspResp r;
                // The response is parsed inside the using block so its stream is still open while
                // OcspResp reads it.
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                	r =new OcspResp(resp.GetResponseStream());
                }

               	//读取返回结果
				if (r.Status != OcspRespGenerator.Successful)
               	{
						// A non-successful status carries no certificate answer, so the code stops
						// before reading the response body.
						MessageBox.Show("OCSP请求失败失败:" + getOcspResponseStatus(r.Status),"出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return ;
                }
              	
               	// Responses are checked in order: status first, then signature, then matching the
               	// certificate ID, then its nextUpdate. The status for a certificate is trusted only
               	// after the signature check passes.
               	BasicOcspResp basicResp = (BasicOcspResp)r.GetResponseObject();
               	// The certificate status is read only after this check passes.
               	if (!verifyOcspResponse(basicResp, caCert))
               	{
					MessageBox.Show("OCSP响应签名验证失败！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return ;
               	}
               	SingleResp singleResp = null;
               	// The responder may answer for several IDs, so the entry matching the requested ID
               	// is searched for.
               	foreach (SingleResp sr in basicResp.Responses)
               	{
               		if (sr.GetCertID().Equals(id))
               		{
               			singleResp = sr;
               			break;
               		}
               	}
               	// No matching entry means the answer is about some other certificate and cannot be
               	// used.
               	if (singleResp == null)
               	{
					MessageBox.Show("OCSP响应与请求的证书不匹配！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return ;
               	}
               	// An answer whose nextUpdate has passed is stale and no longer tells the status.
               	if (singleResp.NextUpdate != null && singleResp.NextUpdate.Value < DateTime.UtcNow)
               	{
					MessageBox.Show("OCSP响应已过期！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return ;
               	}
               	// BouncyCastle reports a good status as null, so null is treated as the
               	// certificate being in good standing.
               	Object certStatus = singleResp.GetCertStatus();
                if (certStatus == null) 
                {
					MessageBox.Show("GDCA签发的证书，证书状态正常.","提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
               	}
                else if (certStatus is RevokedStatus) 
                {
					MessageBox.Show("GDCA签发的证书，证书已被吊销！","提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
               	}
                else 
                {
					MessageBox.Show("GDCA签发的证书，证书状态未知！","提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
               	}
            }
            catch(FormatException formatException)
            {
				// Reached by bad Base64 in the text box or in the CA file.
				MessageBox.Show("证书数据格式错误！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (WebException webException)
            {
				// Any WebException from sending the request or reading the reply lands here.
				MessageBox.Show("连接OCSP服务器超时！","出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch(Exception exception)
            {
				// Other failures, such as parser or cast errors, show the full exception text.
				MessageBox.Show(exception.ToString(),"出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
		}
		/// <summary>
		/// Loads a chosen file into tbCert so the query button can read it from there.
		/// </summary>
		private void btnOpenCertFile_Click(object sender, EventArgs e)
		{
			//打开
			string fileFullName = string.Empty;
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "All Files|*.*"; 
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				fileFullName = dlg.FileName ;
			} 
			else 
			{
				return  ;
			}
			if (fileFullName == null)
			{
				return;
			}
			// The whole file is read into cert_data at once.
			FileStream certStream  = new FileStream(fileFullName,FileMode.Open,FileAccess.Read); 
			BinaryReader binReader = new BinaryReader(certStream);
			cert_data = new byte[certStream.Length]; 
			binReader.Read(cert_data,0,(int)certStream.Length);
			// A file starting with these two byte values is treated as binary and shown as Base64.
			// Any other file is decoded as text with the system default encoding, which suits
			// files that are already PEM or Base64.
			if(cert_data.Length >= 2 && cert_data[0]==0x30 && cert_data[1]==0x82)  
			{
				tbCert.Text = System.Convert.ToBase64String(cert_data);
				cert_fmt = 1;
			}
			else
			{
				tbCert.Text = System.Text.Encoding.Default.GetString(cert_data);
			}
			// The reader and stream are closed only after tbCert is filled.
			binReader.Close(); 
			certStream.Close(); 
			
		}
		void Form1_Load(object sender, EventArgs e)
		{
			
		}
		
		/// <summary>
		/// Ctrl+A selects all the text in the box that raised the event; sender is cast, so the
		/// handler must be attached to a TextBox.
		/// </summary>
		void tbCert_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
			{
				((TextBox)sender).SelectAll();
			}
		}
		
        // 验证证书id,长度，支持的扩展项
	    private class MyChecker : PkixCertPathChecker 
	    {
	        private static int count = 0;                                   // 计数，用于记录次数
	        public override void Init(bool forward) 
	        {
	        }
	
	        /// <summary>
	        /// Returning true lets the validator use this checker whichever direction it walks the
	        /// path.
	        /// </summary>
	        public override bool IsForwardCheckingSupported() 
	        {
	            return true;
	        }
	
	        public override ISet GetSupportedExtensions() 
	        {                                //null表示不支持任何算法扩展域
	            // Returning null claims no extensions, so this checker resolves no critical
	            // extensions for the validator.
	            return null;
	        }
	
	        /// <summary>
	        /// Only counts the call. It never throws, so it never rejects a certificate.
	        /// </summary>
	        public override void Check(X509Certificate cert, ISet unresolvedCritExts) 
	        {                                    //验证算法
	        	count++;
	        }
	
	        public int GetCount() 
	        {
	            return count;
	        }
	    }
	}
}
