/*
 * Decides whether the product may run on this machine. ProductIsActivated builds a machine
 * fingerprint from the first processor ID and the first IP-enabled adapter's MAC. It then loads
 * the settings XML (schema-validated, or rewritten with defaults on any load failure) and compares
 * the decrypted stored activation code and stored version against the fingerprint and the
 * executable's product version. On a mismatch it records the current version, shows the
 * registration dialog pre-filled from the stored user details, writes back what the user entered
 * and, on OK, stores the encrypted code and today's date before saving. The nested Product and
 * User classes read and write single elements by XPath through the shared document and namespace
 * manager, so GetXmlSettings and the nsMgr setup must run before any of them is touched.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using System.Management;
using System.Security.Principal;
using System.Diagnostics;


namespace CalibrateServices
{
    public class ActivationService
    {
        /// <summary>
        /// Folder under CommonApplicationData, shared by every user of the machine. Nothing here
        /// creates it, so XmlTextWriter in RestoreXmlSettingsFile throws DirectoryNotFoundException
        /// if it is absent.
        /// </summary>
        private static readonly string xmlSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PrimaCode\Calibrate";
        private static readonly string xmlSettingsFile = xmlSettingsPath + @"\Calibrate.xml";
        /// <summary>
        /// Null until GetXmlSettings runs; every Product and User accessor dereferences it.
        /// </summary>
        private static XmlDocument xmlSettingsDoc = null;
        /// <summary>
        /// Assigned in ProductIsActivated right after the document loads; it maps prefix "a" to the
        /// schema namespace that all XPath queries here use.
        /// </summary>
        private static XmlNamespaceManager nsMgr = null;
        /// <summary>
        /// Set when the document on disk failed to load or validate and was replaced by defaults.
        /// </summary>
        private static bool xmlValidationFailed;
        /// <summary>
        /// The same bytes serve as both DES key and IV in Encrypt and Decrypt. They must stay eight
        /// bytes long, the length DES requires for both, and any change makes previously stored
        /// activation codes undecryptable.
        /// </summary>
        private static byte[] rgbData = Encoding.ASCII.GetBytes("changeme");

        internal static String XmlSettingsPath
        {
            get { return xmlSettingsPath; }
        }


        // Validate the application settings (in the Calibrate.xml file) against the embedded schema (Calibrate.xsd).
        // If the file is missing or validation fails, the Calibrate.xml file is restored to a default state.

        private static void GetXmlSettings()
        {
            // Cleared first so a failure from an earlier call does not carry over.
            xmlValidationFailed = false;

            XmlReader xmlValidator = null;
            try
            {
                Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CalibrateServices.Calibrate.xsd");
                XmlTextReader myText = new XmlTextReader(myStream);
                XmlReaderSettings readerSettings = new XmlReaderSettings();

                // The schema is registered under its target namespace; only elements in that
                // namespace (the default namespace of the restored file) are validated against it.
                readerSettings.Schemas.Add("http://tempuri.org/Calibrate.xsd", myText);
                readerSettings.ValidationType = ValidationType.Schema;
                readerSettings.ValidationFlags = readerSettings.ValidationFlags | System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;

                // A missing settings file raises FileNotFoundException here, which the first catch
                // handles.
                xmlValidator = XmlTextReader.Create(xmlSettingsFile, readerSettings);
                xmlSettingsDoc = new XmlDocument();
                // No ValidationEventHandler is attached, so a schema error surfaces as an
                // exception during Load and lands in the general catch.
                xmlSettingsDoc.Load(xmlValidator);
                // Closing releases the file so SaveXmlSettings can later overwrite it.
                xmlValidator.Close();
            }
            catch (FileNotFoundException f)
            {
                // The file is written with defaults and then loaded without validation, so the
                // document is always usable after this method.
                RestoreXmlSettingsFile();
                xmlSettingsDoc = new XmlDocument();
                // A null resolver keeps the load from fetching anything external, such as the
                // schemaLocation named in the file.
                xmlSettingsDoc.XmlResolver = null;
                xmlSettingsDoc.PreserveWhitespace = true;   // Preserve formatting, if any
                xmlSettingsDoc.Load(xmlSettingsFile);
                // The flag is set even though the file now holds valid defaults, so callers can
                // tell defaults are in use.
                xmlValidationFailed = true;
            }
            catch (Exception e)
            {
                String exceptionMessage = e.Message;
                // Any other failure, such as a schema violation or malformed XML, also overwrites
                // the file with defaults, discarding the stored activation code and user details.
                RestoreXmlSettingsFile();
                xmlSettingsDoc = new XmlDocument();
                xmlSettingsDoc.XmlResolver = null;
                xmlSettingsDoc.PreserveWhitespace = true;   // Preserve formatting, if any
                xmlSettingsDoc.Load(xmlSettingsFile);
                xmlValidationFailed = true;
            }

        }

        private static void RestoreXmlSettingsFile()
        {
            // Restore the settings file to the default state, generating a new file to orverwrite the first one if it exists.

            if (File.Exists(xmlSettingsFile))
            {
                File.Delete(xmlSettingsFile);
            }

            // Encoded as UTF-8 to match the encoding named in the processing instruction below.
            XmlTextWriter writer = new XmlTextWriter(xmlSettingsFile, System.Text.Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
            writer.WriteComment("IxbeRa Calibrate Application Settings");
            writer.WriteStartElement("application");
            // The xsi prefix is declared so the schemaLocation attribute below can use it.
            writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            // The default namespace matches the one added to the schema set and bound to prefix
            // "a", so the XPath queries in Product and User find these elements.
            writer.WriteAttributeString("", "xmlns", null, "http://tempuri.org/Calibrate.xsd");
            writer.WriteAttributeString("xsi", "schemaLocation", null, "http://tempuri.org/Calibrate.xsd Calibrate.xsd");
            writer.WriteStartElement("product_name");
            writer.WriteString("Calibrate");
            writer.WriteEndElement();
            writer.WriteStartElement("version_installed");
            writer.WriteStartElement("major");
            writer.WriteString("1");
            writer.WriteEndElement();
            writer.WriteStartElement("minor");
            writer.WriteString("0");
            writer.WriteEndElement();
            writer.WriteStartElement("build");
            writer.WriteString("0");
            writer.WriteEndElement();
            writer.WriteStartElement("revision");
            writer.WriteString("0");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("activation");
            writer.WriteStartElement("activation_code");
            // Decrypt cannot read this one-character value as Base64 and returns an empty string,
            // so the restored code never decrypts to a stored code.
            writer.WriteString("X");
            writer.WriteEndElement();
            writer.WriteStartElement("activation_date");
            // Written in the yyyy-MM-dd form that the ActivationDate getter parses exactly.
            writer.WriteString("1980-01-01");
            writer.WriteEndElement();
            writer.WriteStartElement("user_info");
            writer.WriteStartElement("user_name");
            // A single space stands for "no value"; every getter turns " " back into an empty
            // string.
            writer.WriteString(" ");
            writer.WriteEndElement();
            writer.WriteStartElement("user_company");
            writer.WriteString(" ");
            writer.WriteEndElement();
            writer.WriteStartElement("address_street");
            writer.WriteString(" ");
            writer.WriteEndElement();
            writer.WriteStartElement("address_city");
            writer.WriteString(" ");
            writer.WriteEndElement();
            writer.WriteStartElement("address_state");
            writer.WriteString(" ");
            writer.WriteEndElement();
            writer.WriteStartElement("address_zip");
            writer.WriteString(" ");
            writer.WriteEndElement();
            writer.WriteStartElement("address_country");
            writer.WriteString(" ");
            writer.WriteEndElement();
            writer.WriteStartElement("user_telephone");
            writer.WriteString(" ");
            writer.WriteEndElement();
            writer.WriteStartElement("user_email");
            writer.WriteString(" ");
            writer.WriteEndElement();

            // These three end calls close user_info, activation and application, in that order.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            // Flushed before Close so the whole tree reaches the file before SaveXmlSettings or a
            // reload touches it.
            writer.Flush();
            writer.Close();
        }


        internal static bool XmlValidationFailed
        {
            get { return xmlValidationFailed; }
            set { xmlValidationFailed = value; }
        }

        internal static void SaveXmlSettings()
        {
            // Writes the whole in-memory document back over the file, so every Product and User
            // change made since loading is committed together.
            xmlSettingsDoc.Save(xmlSettingsFile);
        }

        public Boolean AdministrativeUser()
        {

            // In Windows XP (before SP2), simply looking for the Administrators group in the user's windows id failed to identify
            // an administrator. In SP2, the SID check was changed to determine if a user is in the groups applied to the user's
            // accessToken, whereas prior to that it identified if a user's primary group was Administrators. 
            // The WindowsPrincipal class is used because it has the IsInRole method.

            if (Environment.OSVersion.Platform.ToString() != "Win32NT")
            {
                // On platforms other than Win32NT the method reports administrator rights without
                // any check.
                return true;
            }

            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);
            // IsInRole checks the built-in Administrators group against the groups in the current
            // token.
            return (principal.IsInRole(WindowsBuiltInRole.Administrator));
        }

        public static Boolean ProductIsActivated()
        {
            String Cpu_ProcessorId = string.Empty;
            ManagementClass mcProcessor = new ManagementClass("Win32_Processor");
            ManagementObjectCollection mcAll = mcProcessor.GetInstances();
            // Every instance is disposed, but only the first one's ProcessorId is kept.
            foreach (ManagementObject mo in mcAll)
            {
                if (Cpu_ProcessorId == string.Empty)
                {
                    Cpu_ProcessorId = mo.Properties["ProcessorId"].Value.ToString();
                }
                mo.Dispose();
            }

            String mbMacAddress= string.Empty;

            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // Takes the first adapter with IP enabled in the order WMI enumerates them, so a
                // change in adapters can change the fingerprint.
                if (mbMacAddress == string.Empty && (bool)mo["IPEnabled"] == true)
                {
                    mbMacAddress = mo["MacAddress"].ToString();
                }
                mo.Dispose();
            }
            // Colons are stripped, so "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF" before it is
            // appended.
            mbMacAddress = mbMacAddress.Replace(":", "");

            // The fingerprint is the processor ID followed by the MAC, upper-cased; the comparison
            // below is case-sensitive, so the stored code must decrypt to exactly this text.
            String DEncode = (Cpu_ProcessorId + mbMacAddress).ToUpper();

            // Must come before the namespace manager is built and before any Product or User
            // accessor runs, since those accessors read xmlSettingsDoc and nsMgr.
            GetXmlSettings();                       // get the doc
            nsMgr = new XmlNamespaceManager(xmlSettingsDoc.NameTable);
            nsMgr.AddNamespace("a", "http://tempuri.org/Calibrate.xsd");

            // A stored single space comes back as an empty string, which Decrypt also turns into
            // an empty string.
            String activationCode = Product.ActivationCode;                               // Code read in from settings file
            // if decrypted code from settings file == DEncode and the installed version is current, return true

            String aVersion = "{0}.{1}.{2}.{3}";
            // Version as stored in the settings file, rebuilt as "major.minor.build.revision" to
            // compare with the executable's product version.
            String activatedVersion = String.Format(aVersion, Product.VersionMajor, Product.VersionMinor, Product.VersionBuild, Product.VersionRevision);

            // Both conditions are required, so replacing calibrate.exe with a different product
            // version forces a new activation even on the same machine.
            if (Decrypt(activationCode).Equals(DEncode) && activatedVersion == CalibrateVersion())
            {
                return true;
            }

            else
            {
                String ActivationType = (activatedVersion == "1.0.0.0") ? "FirstActivation" : "UpgradeActivation";

                // if not, assign CalibrateVersion() to the installed version, and invoke registration dialog.
                Product.VersionMajor = CalibrateVersion().Split('.')[0];
                // CalibrateVersion always formats four dot-separated parts, so indexes 0 to 3
                // exist. The new version is written before the dialog, and is saved even if the
                // user cancels.
                Product.VersionMinor = CalibrateVersion().Split('.')[1];
                Product.VersionBuild = CalibrateVersion().Split('.')[2];
                Product.VersionRevision = CalibrateVersion().Split('.')[3];

                RegistrationDlg registrationDialog = new RegistrationDlg();
                registrationDialog.UserName = User.Name;
                registrationDialog.UserCompany = User.Company;
                registrationDialog.UserStreet = User.Street;
                registrationDialog.UserCity = User.City;
                registrationDialog.UserState = User.State;
                registrationDialog.UserZip = User.Zip;
                registrationDialog.UserCountry = User.Country;
                registrationDialog.UserTelephone = User.Telephone;
                registrationDialog.UserEmail = User.Email;
                registrationDialog.ActivationType = ActivationType;
                // The dialog receives the stored details (single-space placeholders already turned
                // into empty strings) and the current version.
                registrationDialog.CalibrateVersion = CalibrateVersion();

                // Blocks until the registration dialog closes.
                DialogResult dlgresult = registrationDialog.ShowDialog();

                // The entered details are copied back whatever the result, so edits persist
                // through the save below even when the dialog is cancelled.
                User.Name = registrationDialog.UserName;
                User.Company = registrationDialog.UserCompany;
                User.Street = registrationDialog.UserStreet;
                User.City = registrationDialog.UserCity;
                User.State = registrationDialog.UserState;
                User.Zip = registrationDialog.UserZip;
                User.Country = registrationDialog.UserCountry;
                User.Telephone = registrationDialog.UserTelephone;
                User.Email = registrationDialog.UserEmail;

                if (dlgresult == DialogResult.OK)
                {
                    // the current installed version has been updated to CalibrateVersion
                    Product.ActivationCode = Encrypt(registrationDialog.ActivationCode);
                    // Stored as a date only, in yyyy-MM-dd form.
                    Product.ActivationDate = DateTime.Today;
                    SaveXmlSettings();
                    // Returns true straight after saving, without re-running the fingerprint
                    // comparison.
                    return true;
                }

                // can't activate
                SaveXmlSettings();
                return false;
            }
        }

        /// <summary>
        /// Each property runs its XPath query again on every access; an element missing from the
        /// document makes SelectSingleNode return null.
        /// </summary>
        internal class Product
        {
            internal static String InstallPath
            {
                get
                {
                    XmlElement running_installPath = (xmlSettingsDoc.SelectSingleNode("/a:application/a:install_path",
                        nsMgr)) as XmlElement;

                    // A single space is the stored form of "empty", as written by
                    // RestoreXmlSettingsFile.
                    if (running_installPath.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_installPath.InnerText;
                    }
                }
                set
                {
                    XmlElement installPath = (xmlSettingsDoc.SelectSingleNode("/a:application/a:install_path",
                        nsMgr)) as XmlElement;

                    // The value is written as given; an empty string is not turned into a single
                    // space here.
                    installPath.InnerText = value;
                }
            }


            internal static String ActivationCode
            {
                get
                {
                    XmlElement running_activationCode = (xmlSettingsDoc.SelectSingleNode(
                        "/a:application/a:activation/a:activation_code",
                        nsMgr)) as XmlElement;

                    if (running_activationCode.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_activationCode.InnerText;
                    }
                }
                set
                {
                    XmlElement activationCode = (xmlSettingsDoc.SelectSingleNode(
                        "/a:application/a:activation/a:activation_code",
                        nsMgr)) as XmlElement;

                    activationCode.InnerText = value;
                }
            }

            internal static DateTime ActivationDate
            {
                get
                {
                    XmlElement running_user_activationDate = (xmlSettingsDoc.SelectSingleNode(
                        "/a:application/a:activation/a:activation_date",
                        nsMgr)) as XmlElement;

                    // Parses only the exact yyyy-MM-dd form; any other text in the element throws
                    // FormatException.
                    return XmlConvert.ToDateTime(running_user_activationDate.InnerText, "yyyy-MM-dd");

                }
                set
                {
                    XmlElement user_activationDate = (xmlSettingsDoc.SelectSingleNode(
                        "/a:application/a:activation/a:activation_date",
                        nsMgr)) as XmlElement;

                    // Formats back into the same yyyy-MM-dd form the getter expects.
                    user_activationDate.InnerText = XmlConvert.ToString(value, "yyyy-MM-dd");
                }
            }  
            
            internal static String VersionMajor
            {
                get
                {
                    XmlElement running_versionMajor = (xmlSettingsDoc.SelectSingleNode("/a:application/a:version_installed/a:major",
                        nsMgr)) as XmlElement;

                    if (running_versionMajor.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_versionMajor.InnerText;
                    }
                }
                set
                {
                    XmlElement versionMajor = (xmlSettingsDoc.SelectSingleNode("/a:application/a:version_installed/a:major",
                        nsMgr)) as XmlElement;

                    // The version setters store plain text; ProductIsActivated passes them the
                    // parts split from CalibrateVersion.
                    versionMajor.InnerText = value;
                }
            }

            internal static String VersionMinor
            {
                get
                {
                    XmlElement running_versionMinor = (xmlSettingsDoc.SelectSingleNode("/a:application/a:version_installed/a:minor",
                        nsMgr)) as XmlElement;

                    if (running_versionMinor.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_versionMinor.InnerText;
                    }
                }
                set
                {
                    XmlElement versionMinor = (xmlSettingsDoc.SelectSingleNode("/a:application/a:version_installed/a:minor",
                        nsMgr)) as XmlElement;

                    versionMinor.InnerText = value;
                }
            }

            internal static String VersionBuild
            {
                get
                {
                    XmlElement running_versionBuild = (xmlSettingsDoc.SelectSingleNode("/a:application/a:version_installed/a:build",
                        nsMgr)) as XmlElement;

                    if (running_versionBuild.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_versionBuild.InnerText;
                    }
                }
                set
                {
                    XmlElement versionBuild = (xmlSettingsDoc.SelectSingleNode("/a:application/a:version_installed/a:build",
                        nsMgr)) as XmlElement;

                    versionBuild.InnerText = value;
                }
            }

            internal static String VersionRevision
            {
                get
                {
                    XmlElement running_versionRevision = (xmlSettingsDoc.SelectSingleNode("/a:application/a:version_installed/a:revision",
                        nsMgr)) as XmlElement;

                    if (running_versionRevision.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_versionRevision.InnerText;
                    }
                }
                set
                {
                    XmlElement versionRevision = (xmlSettingsDoc.SelectSingleNode("/a:application/a:version_installed/a:revision",
                        nsMgr)) as XmlElement;

                    versionRevision.InnerText = value;
                }
            }
        }


        /// <summary>
        /// Same pattern as Product: one XPath query per access under activation/user_info, with a
        /// single space read back as empty.
        /// </summary>
        internal class User
        {
            internal static String Name
            {
                get
                {
                    XmlElement running_user_name = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:user_name",
                        nsMgr)) as XmlElement;

                    if (running_user_name.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_user_name.InnerText;
                    }
                }
                set
                {
                    XmlElement user_name = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:user_name",
                        nsMgr)) as XmlElement;

                    user_name.InnerText = value;
                }
            }

            internal static String Company
            {
                get
                {
                    XmlElement running_user_company = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:user_company",
                        nsMgr)) as XmlElement;

                    if (running_user_company.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_user_company.InnerText;
                    }
                }
                set
                {
                    XmlElement user_company = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:user_company",
                        nsMgr)) as XmlElement;
                    // Only Company turns an empty value into a single space, so setting "" stores
                    // " " and the getter returns "" again; the other setters store "" as is.
                    user_company.InnerText = (value.Length == 0) ? " " : value;
                }
            }

            internal static String Street
            {
                get
                {
                    XmlElement running_user_street = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_street",
                        nsMgr)) as XmlElement;

                    if (running_user_street.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_user_street.InnerText;
                    }
                }
                set
                {
                    XmlElement user_street = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_street",
                        nsMgr)) as XmlElement;

                    user_street.InnerText = value;
                }
            }


            internal static String City
            {
                get
                {
                    XmlElement running_user_city = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_city",
                        nsMgr)) as XmlElement;

                    if (running_user_city.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_user_city.InnerText;
                    }
                }
                set
                {
                    XmlElement user_city = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_city",
                        nsMgr)) as XmlElement;

                    user_city.InnerText = value;
                }
            }

            internal static String State
            {
                get
                {
                    XmlElement running_user_state = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_state",
                        nsMgr)) as XmlElement;

                    if (running_user_state.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_user_state.InnerText;
                    }
                }
                set
                {
                    XmlElement user_state = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_state",
                        nsMgr)) as XmlElement;

                    user_state.InnerText = value;
                }
            }

            internal static String Zip
            {
                get
                {
                    XmlElement running_user_zip = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_zip",
                        nsMgr)) as XmlElement;

                    if (running_user_zip.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_user_zip.InnerText;
                    }
                }
                set
                {
                    XmlElement user_zip = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_zip",
                        nsMgr)) as XmlElement;

                    user_zip.InnerText = value;
                }
            }

            internal static String Country
            {
                get
                {
                    XmlElement running_user_country = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_country",
                        nsMgr)) as XmlElement;

                    if (running_user_country.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_user_country.InnerText;
                    }
                }
                set
                {
                    XmlElement user_country = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:address_country",
                        nsMgr)) as XmlElement;

                    user_country.InnerText = value;
                }
            }


            internal static String Telephone
            {
                get
                {
                    XmlElement running_user_telephone = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:user_telephone",
                        nsMgr)) as XmlElement;

                    if (running_user_telephone.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_user_telephone.InnerText;
                    }
                }
                set
                {
                    XmlElement user_telephone = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:user_telephone",
                        nsMgr)) as XmlElement;

                    user_telephone.InnerText = value;
                }
            }

            internal static String Email
            {
                get
                {
                    XmlElement running_user_email = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:user_email",
                        nsMgr)) as XmlElement;

                    if (running_user_email.InnerText == " ")
                    {
                        return "";
                    }
                    else
                    {
                        return running_user_email.InnerText;
                    }
                }
                set
                {
                    XmlElement user_email = (xmlSettingsDoc.SelectSingleNode("/a:application/a:activation/a:user_info/a:user_email",
                        nsMgr)) as XmlElement;

                    user_email.InnerText = value;
                } 
            }
        }



        // this is used to populate the version number assigned to the activation, which may be lower than the most recent available version. 
        public static string CalibrateVersion()
        {
            // Reads the version resource of calibrate.exe in the startup folder; if that file is
            // missing, GetVersionInfo throws FileNotFoundException.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Application.StartupPath + @"\calibrate.exe");
            string CalibrateVersion = string.Format("{0}.{1}.{2}.{3}",
                        myFileVersionInfo.ProductMajorPart,
                        myFileVersionInfo.ProductMinorPart,
                        myFileVersionInfo.ProductBuildPart,
                        myFileVersionInfo.ProductPrivatePart);

            return CalibrateVersion;
        }


        private static string Encrypt(string originalString)
        {

            if (String.IsNullOrEmpty(originalString))
            {
                throw new ArgumentNullException("The string which needs to be encrypted can not be null.");
            }
            // DES with the default CBC mode and PKCS7 padding, keyed and initialised with rgbData.
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateEncryptor(rgbData, rgbData),
                CryptoStreamMode.Write);
            // StreamWriter encodes the text as UTF-8, which the StreamReader in Decrypt reads
            // back.
            StreamWriter writer = new StreamWriter(cryptoStream);
            writer.Write(originalString);
            writer.Flush();
            // FlushFinalBlock must follow the writer flush so every character reaches the crypto
            // stream before the padded last block is written.
            cryptoStream.FlushFinalBlock();
            writer.Flush();
            // GetBuffer can be longer than the data, so the length limits the output to the bytes
            // written: a 12-byte input pads to 16 bytes and gives 24 Base64 characters.
            return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);

        }


        private static string Decrypt(string cryptedString)
        {
            if (String.IsNullOrEmpty(cryptedString))
            {
                // Empty or null input gives an empty string instead of an exception.
                return "";
            }
            try
            {
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                // Text that is not valid Base64 throws FormatException here, which the catch below
                // turns into an empty string.
                MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
                CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(rgbData, rgbData),
                    CryptoStreamMode.Read);
                StreamReader reader = new StreamReader(cryptoStream);
                return reader.ReadToEnd();
            }
            catch
            {
                // Any failure, such as bad Base64 or bad padding, reads as "no code" rather than
                // propagating.
                return "";
            }

        }

    }

}
