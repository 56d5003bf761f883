/*
 * Holds the fields of a product license and loads them from an XML file whose bytes must carry a
 * valid RSA signature. The parameterless constructor leaves a demo license that is not valid, and
 * the file constructors then run Load. Load finds the file, verifies the Base64 signature over the
 * raw bytes with an embedded public key and SHA-1, and only then parses the XML into Product,
 * LicenseID, Customer, an optional product version and an optional expiry date. Derived classes
 * can read extra attributes in License_Parse and add text to the display string through
 * GetLicenseDetails. The expiry checks compare the parsed date with the current UTC time.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.Linq;
using MitaRel.Common.Helpers.Encryption;
using MitaRel.Common.Helpers.Xml;

namespace MitaRel.Common.Helpers.License
{
    /// <summary>
    /// Only members marked DataMember take part in the data contract, so a serialized copy carries
    /// neither the validation result nor the file path or signature.
    /// </summary>
    [DataContract]
    public class TsLicense
    {
        public const string DEMO_CUSTOMER = "DEMO";
        const string DATE_TIME_FORMAT = "yyyy-MM-dd";
        const string DATE_TIME_FORMAT_ALTERNATIVE = "yyyy-M-d";


        public string Signature { get; private set; }
        public string FilePath { get; private set; }

        public bool IsValidLicense { get; private set; }
        /// <summary>
        /// This is an exact string comparison, so a verified file whose customer attribute reads
        /// DEMO also counts as a demo license.
        /// </summary>
        public bool IsDemo { get { return Customer == DEMO_CUSTOMER; } }

        [DataMember]
        public string Customer { get; set; }
        
        [DataMember]
        public string LicenseID { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public DateTime? ExpireDate { get; set; }

        [DataMember]
        public TaLicense_ProductVersion ProductVersion { get; set; }

        public TsLicense()
        {
            Customer = DEMO_CUSTOMER;
            IsValidLicense = false;
        }
        
        /// <summary>
        /// Read only by Load; the three-argument constructor sets it before calling Load, so the
        /// initializer matters only for instances built without a file.
        /// </summary>
        bool _tryLoadFromCurrAssemblyFolderIfDoesntExist = true;

        public TsLicense(string filePath, string signature, bool tryLoadFromCurrAssemblyFolderIfDoesntExist)
            : this()
        {
            FilePath = filePath;
            Signature = signature;
            _tryLoadFromCurrAssemblyFolderIfDoesntExist = tryLoadFromCurrAssemblyFolderIfDoesntExist;
            // Load throws on any failure, so an instance that this constructor returns has passed
            // the signature check and has been parsed.
            Load();
        }

        public TsLicense(string filePath, string signature)
            : this(filePath, signature, true)
        {
        }


        public override string ToString()
        {
            return GetDisplayStr(false);
        }

        public string GetDisplayStr(bool shortForm)
        {
            var sb = new System.Text.StringBuilder(Product ?? "");
            sb.Append(" ");

            if (IsDemo)
            {
                sb.Append("DEMO license.");
            }
            else
            {
                sb.AppendFormat("license to {0}.", Customer ?? "");
            }

            if (shortForm)
                return sb.ToString();

            // For example, Product "P", Customer "C", LicenseID "7", no expiry and no version give
            // "P license to C. Details: License ID = 7, Expires on date = never, Product version =
            // N/A." With shortForm only "P license to C." is returned.
            sb.AppendFormat(" Details: License ID = {0}, Expires on date = {1}, Product version = {2}",
                                     LicenseID,
                                     ExpireDate.HasValue ? ExpireDate.Value.ToString(DATE_TIME_FORMAT) : "never",
                                     ProductVersion == null ? "N/A" : ProductVersion.AsString);

            var licenseDetails = GetLicenseDetails();

            // A null from GetLicenseDetails ends the text with a period; otherwise the details
            // follow after a comma and are closed with a period.
            if (licenseDetails != null)
            {
                sb.AppendFormat(", {0}.", licenseDetails);
            }
            else
            {
                sb.Append(".");
            }

            return sb.ToString();
        }

        public virtual string GetLicenseDetails()
        {
            return null;
        }



        void Load()
        {
            try
            {
                IsValidLicense = false;

                // Test whether we can load from an assembly relative file path instead of the absolute file path
                string licenseFilePath = FilePath;
                // The fallback keeps only the file name from FilePath and looks for it next to the
                // executing assembly; if neither file exists, the error names the original path.
                if (!File.Exists(licenseFilePath) && _tryLoadFromCurrAssemblyFolderIfDoesntExist)
                {
                    string assemblyFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location); 
                    string assemblyRelativeFilePath = Path.Combine(
                                                        assemblyFolder, 
                                                        Path.GetFileName(licenseFilePath));
                    if (File.Exists(assemblyRelativeFilePath))
                    {
                        licenseFilePath = assemblyRelativeFilePath;
                    }
                }

                if (!File.Exists(licenseFilePath))
                {
                    throw new Exception(string.Format("License file [{0}] does not exist", licenseFilePath));
                }

                // Get the bytes of the file 
                var bytes = File.ReadAllBytes(licenseFilePath);

                // The check uses the bytes exactly as read, so any change to the file, even
                // whitespace, makes verification fail.
                using (var rsaProvider = new RSACryptoServiceProvider())
                {
                    // Setup parameters for RSA - only need to setup public key, we are just verifying
                    rsaProvider.FromXmlString("<RSAKeyValue><Modulus>pZU1n+zsBKOtITEZZFyG4EfMM47YWmcG/WW8se67g2dssiNMvxP1GJLQB3iE0l6oWplvBkhv1XwZobESUc4rjTFYPNPBZqM3zMfeT4AeiCJ3QDpNnyV2Ogpz3BNN0JDHy9PfH7CGglJXR7l1UdUH72jhof2bkpk2Cma7z/bzVtU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");

                    // Signature must be Base64; a null or malformed value throws here and is
                    // wrapped by the outer catch.
                    byte[] signarr = Convert.FromBase64String(Signature);

                    // Verify the hashed result against the one received
                    using (var hashAlgo = new SHA1CryptoServiceProvider())
                    {
                        IsValidLicense = rsaProvider.VerifyData(bytes, hashAlgo, signarr);
                    }

                }

                // Parsing only happens after a valid signature, so no license field is set from an
                // unverified file.
                if (!IsValidLicense)
                {
                    throw new Exception("Invalid signature");
                }

                // The XML is read from the same verified bytes rather than from the file again, so
                // what was checked is exactly what gets parsed.
                using (var ms = new MemoryStream(bytes))
                {
                    ms.Flush();
                    ms.Position = 0;

                    XDocument doc = XDocument.Load(ms);

                    License_FromXMLDoc(doc);
                }
            }
            catch (Exception exc)
            {
                // The message uses FilePath, not the assembly-relative path that may actually have
                // been read.
                throw new Exception(String.Format("While trying to load license file [{0}]", FilePath ?? ""), exc);
            }
        }

        void License_FromXMLDoc(XDocument doc)
        {
            try
            {
                XElement licenseElement = doc.GetDescendantByName("license");

                Product = licenseElement.GetAttribute("product").Value;
                LicenseID = licenseElement.GetAttribute("licenseID").Value;
                Customer = licenseElement.GetAttribute("customer").Value;


                // When no version is specified, ProductVersion stays null and the display string
                // shows N/A.
                if (TaLicense_ProductVersion.IsSpecified(licenseElement))
                {
                    ProductVersion = new TaLicense_ProductVersion(licenseElement);
                }

                // An empty expireDate means no expiry; HasLicenseExpired then returns false and
                // CalcExpireTimeSpan returns null.
                string expireDate = licenseElement.GetAttribute("expireDate").Value;


                // Expire date is optional!
                if (string.IsNullOrEmpty(expireDate))
                {
                    ExpireDate = null;
                }
                else
                {
                    // Expire date - parse it to DataTime

                    try
                    {
                        ExpireDate = DateTime.ParseExact(expireDate, DATE_TIME_FORMAT,
                                                         System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        try
                        {
                            ExpireDate = DateTime.ParseExact(expireDate, DATE_TIME_FORMAT_ALTERNATIVE,
                                                         System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch { }
                    }

                    // ExpireDate is still null from construction at this point, so it remaining
                    // null means both formats failed to parse.
                    if (!ExpireDate.HasValue)
                    {
                        throw new Exception(string.Format("Error parsing expireDate. Allowed formats are {0} and {1}",
                            DATE_TIME_FORMAT, DATE_TIME_FORMAT_ALTERNATIVE));
                    }
                }

                // Runs last, after the base fields are set, so an override can read them; its
                // exceptions are wrapped like those from the base parsing.
                License_Parse(licenseElement);

            }
            catch (Exception exc)
            {
                throw new Exception("While parsing license xml", exc);
            }

        }

        protected virtual void License_Parse(XElement licenseElement)
        {
        }


        public bool HasLicenseExpired()
        {
            if (!ExpireDate.HasValue)
                return false; //never expire

            // The parsed date has no time part and is compared directly with UTC now, so the
            // license counts as expired from midnight at the start of that date.
            return DateTime.UtcNow > ExpireDate.Value;
        }

        public TimeSpan? CalcExpireTimeSpan()
        {
            if (!ExpireDate.HasValue)
            {
                return null; //never expire
            }

            var expireDate = ExpireDate.Value;
            var now = DateTime.UtcNow;

            if (now >= expireDate)
                return TimeSpan.Zero;

            // Five minutes are added to the remaining time; with 2 hours left the result is
            // 2:05:00. Once the date has been reached the result is zero rather than negative.
            TimeSpan timeSpan = expireDate - now + TimeSpan.FromMinutes(5);

            return timeSpan;
        }



        public string CheckLicense()
        {
            // Only expiry is checked here, not IsValidLicense; null means the license is usable
            // and any other value is the message to show.
            if (HasLicenseExpired())
            {
                return "License expired";
            }

            return null;
        }


    }
}
