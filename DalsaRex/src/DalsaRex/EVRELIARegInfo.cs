using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DalsaRex
{
    /// <summary>
    /// Holds one user's registration details plus a snapshot of the original values. IsDirty is
    /// true while any current value differs from its snapshot, and IsDirtyChanged is raised only
    /// when that flag flips.
    /// </summary>
    public class EVRELIARegInfo
    {
        private bool _isDirty;
        private bool _isDirtyChangedSuspended;

        #region Private strings for registration info element names

        private readonly string _CSRS1CSRegInfo = "SRS1CSRegInfo";

        private readonly string _CName = "Name";
        private readonly string _CEmail = "Email";
        private readonly string _CCompany = "Company";
        private readonly string _CCountryCode = "CountryCode";
        private readonly string _CEmailProductInfo = "EmailProductInfo";
        private readonly string _CEmailDataFitTipsAndNewsletter = "EmailDataFitTipsAndNewsletter";

        #endregion

        #region Private variables for registration info

        // Defaults are for a new registration
        private string _name = string.Empty;
        private string _email = string.Empty;
        private string _company = string.Empty;
        private string _countryCode = string.Empty;
        /// <summary>
        /// A new registration opts in to both mailings until the user or a loaded file says
        /// otherwise.
        /// </summary>
        private bool _emailProductInfo = true;
        private bool _emailExcelTips = true;

        #endregion

        #region Private variables for original registration info
        /// <summary>
        /// Initialized to same as the common variables above. The variables below are different from the above in that:
        /// The variables above are updated as the user updates the form, and the variables below are only used to 
        /// compare to see if the current variables have changed from the originals.
        /// </summary>
        private string _nameOrig = string.Empty;
        private string _emailOrig = string.Empty;
        private string _companyOrig = string.Empty;
        private string _countryCodeOrig = string.Empty;
        private bool _emailProductInfoOrig = true;
        private bool _emailExcelTipsOrig = true;
        #endregion

        #region Class constructor and event
        public EVRELIARegInfo(EVRELIARegInfo origVals = null)
        {
            // The passed object's current values become the originals, so IsDirty reflects the
            // differences from it.
            if (origVals != null)
            {
                SetOrigVals(origVals);
            }
        }
        public event EventHandler IsDirtyChanged;
        #endregion

        #region Public access to variables and properties
        public string Name
        {
            get { return _name; }
            set
            {
                // An unchanged value neither marks the object dirty nor raises the event.
                if (_name == value) return;
                _name = value;
                UpdateIsDirty();
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (string.Compare(_email, value, StringComparison.InvariantCultureIgnoreCase) == 0) return;
                _email = value;
                UpdateIsDirty();
            }
        }

        public string Company
        {
            get { return _company; }
            set
            {
                if (string.Compare(_company, value, StringComparison.InvariantCulture) == 0) return;
                _company = value;
                UpdateIsDirty();
            }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            set
            {
                if (string.Compare(_countryCode, value, StringComparison.InvariantCulture) == 0) return;
                _countryCode = value;
                UpdateIsDirty();
            }
        }

        public bool EmailProductInfo
        {
            get { return _emailProductInfo; }
            set
            {
                if (_emailProductInfo == value) return;
                _emailProductInfo = value;
                UpdateIsDirty();
            }
        }

        public bool EmailExcelTips
        {
            get { return _emailExcelTips; }
            set
            {
                if (_emailExcelTips == value) return;
                _emailExcelTips = value;
                UpdateIsDirty();
            }
        }

        // Are there any changes vs the original registration info?
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                // Repeated edits while already dirty raise IsDirtyChanged only once.
                if (_isDirty == value) return;
                _isDirty = value;

                if (IsDirtyChanged != null)
                {
                    IsDirtyChanged(this, new EventArgs());
                }
            }
        }
        #endregion

        #region Utility classes for external IO with registration input forms

        public class Utf8StringWriter : StringWriter
        {
            public Utf8StringWriter(StringBuilder sb) : base(sb)
            {
            }

            /// <summary>
            /// A StringWriter reports UTF-16 by default. Overriding Encoding makes XDocument.Save
            /// write encoding="utf-8" in the declaration.
            /// </summary>
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
        #endregion

        /// <summary>
        /// This is a utility function to parse a string and return a EVRELIARegInfo object.
        /// The xml string would normally look like this:
        /// <?xml version="1.0" encoding="utf-8"?>
        /// <Root>
        /// <SRS1CSRegInfo>
        /// <Name>...</Name>
        /// <Email>...</Email>
        /// <Company>...</Company>
        /// <CountryCode>US</CountryCode>
        /// <EmailProductInfo>true</EmailProductInfo>
        /// <EmailDataFitTipsAndNewsletter>True</EmailDataFitTipsAndNewsletter>
        /// </SRS1CSRegInfo>
        /// </Root>
        /// </summary>
        public EVRELIARegInfo GetRegInfoFromXml(string xml)
        {
            bool emailProdInfo, emailTips;

            // Values go through the setters, so the result compares against the empty and opt-in
            // defaults and may already be dirty. Call ResetIsDirty or SetOrigVals to get a clean
            // baseline.
            var ret = new EVRELIARegInfo();

            // Parse the xml
            XDocument xdoc = null;
            try
            {
                // Malformed or null input returns null instead of throwing.
                xdoc = XDocument.Parse(xml);
            }
            catch { }

            if (xdoc == null) { return null; }

            // Get the SRS1CSRegInfo element
            var regElem = xdoc.Descendants(_CSRS1CSRegInfo).FirstOrDefault(i => true); // "true" used to get just first element if there are multiple
            if (regElem == null) { return null; }

            // Get the various values within regElem
            var el = regElem.Descendants(_CName).FirstOrDefault(i => true);
            // A missing child element keeps the default value instead of clearing it.
            if (el != null) { ret.Name = el.Value; }

            el = regElem.Descendants(_CEmail).FirstOrDefault(i => true);
            if (el != null) { ret.Email = el.Value; }

            el = regElem.Descendants(_CCompany).FirstOrDefault(i => true);
            if (el != null) { ret.Company = el.Value; }

            el = regElem.Descendants(_CCountryCode).FirstOrDefault(i => true);
            if (el != null) { ret.CountryCode = el.Value; }

            var elOk = regElem.Descendants(_CEmailProductInfo).FirstOrDefault(i => true);
            if (elOk != null)
            {
                // Values that bool.TryParse rejects, such as "yes" or "1", keep the opt-in
                // default. Both "true" and "True" parse.
                if (bool.TryParse(elOk.Value, out emailProdInfo))
                {
                    ret.EmailProductInfo = emailProdInfo;
                }
            }

            elOk = regElem.Descendants(_CEmailDataFitTipsAndNewsletter).FirstOrDefault(i => true);
            if (elOk != null)
            {
                if (bool.TryParse(elOk.Value, out emailTips))
                {
                    ret.EmailExcelTips = emailTips;
                }
            }

            return ret;
        }

        /// <summary>
        /// This is a utility function to retrieve registration info from the xml file that may have been saved
        /// when the user has entered their registration info previously.
        /// Return a EVRELIARegInfo object, or null if the file does not exist or is not valid.
        /// </summary>
        public EVRELIARegInfo GetSavedRegInfoFromXmlFile()
        {
            var ret = new EVRELIARegInfo();

            var fullPath = Global.PrefsRegFullPath;

            // A missing file returns null, not an empty object.
            if (string.IsNullOrEmpty(fullPath) || !File.Exists(fullPath)) { return null; }

            // Read in the file's contents
            var xml = string.Empty;
            try
            {
                if (File.Exists(fullPath))
                {
                    xml = File.ReadAllText(fullPath);
                }
            }
            catch { }

            XElement targetElem = null;
            try
            {
                // If reading failed, xml is still empty and Parse throws, so targetElem stays null
                // and the method returns null.
                XDocument xdoc = XDocument.Parse(xml);
                targetElem = xdoc.Descendants(_CSRS1CSRegInfo).FirstOrDefault(i => true); // "true" used to get just first element if there are multiple
            }
            catch { }

            if (targetElem == null) { return null; }

            // Unlike GetRegInfoFromXml, a missing child sets the property to an empty string.
            ret.Name = GetChildValFromXElem(targetElem, _CName);
            ret.Email = GetChildValFromXElem(targetElem, _CEmail);
            ret.Company = GetChildValFromXElem(targetElem, _CCompany);
            ret.CountryCode = GetChildValFromXElem(targetElem, _CCountryCode);

            bool ok;
            if (bool.TryParse(GetChildValFromXElem(targetElem, _CEmailProductInfo), out ok))
            {
                ret.EmailProductInfo = ok;
            }
            if (bool.TryParse(GetChildValFromXElem(targetElem, _CEmailDataFitTipsAndNewsletter), out ok))
            {
                ret.EmailExcelTips = ok;
            }

            return ret;
        }

        /// <summary>
        /// This save method always overwrites the existing file, with the assumption that we are the only ones supposed to be using
        /// this for now.
        /// </summary>
        public bool Save()
        {
            var fullPath = Global.PrefsRegFullPath;

            // Save reports failure through its return value and never throws. It does not reset
            // IsDirty.
            if (string.IsNullOrEmpty(fullPath)) { return false; }

            // Get the xml string to save
            try
            {
                // First try to save the xml string to file
                var xml = GetXml();
                if (string.IsNullOrEmpty(xml))
                {
                    return false;
                }

                // WriteAllText replaces any existing file in full.
                File.WriteAllText(fullPath, xml);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void ResetIsDirty()
        {
            _isDirtyChangedSuspended = true;
            try
            {
                _nameOrig = _name;
                _emailOrig = _email;
                _companyOrig = _company;
                _countryCodeOrig = _countryCode;
                _emailProductInfoOrig = _emailProductInfo;
                _emailExcelTipsOrig = _emailExcelTips;
            }
            finally
            {
                _isDirtyChangedSuspended = false;
            }
            // After the snapshot, every current value equals its original. This call therefore
            // sets IsDirty to false and raises IsDirtyChanged if the object was dirty.
            UpdateIsDirty();
        }

        /// <summary>
        /// regOrig must not be null. Its current values become this instance's baseline, so IsDirty
        /// then reflects the differences from that other object.
        /// </summary>
        public void SetOrigVals(EVRELIARegInfo regOrig)
        {
            _isDirtyChangedSuspended = true;
            try
            {
                _nameOrig = regOrig.Name;
                _emailOrig = regOrig.Email;
                _companyOrig = regOrig.Company;
                _countryCodeOrig = regOrig.CountryCode;
                _emailProductInfoOrig = regOrig.EmailProductInfo;
                _emailExcelTipsOrig = regOrig.EmailExcelTips;
            }
            finally
            {
                _isDirtyChangedSuspended = false;
            }
            UpdateIsDirty();
        }

        #region Private methods
        private void UpdateIsDirty()
        {
            if (_isDirtyChangedSuspended) { return; }

            // Email is compared ignoring case. The other strings use culture-aware comparison, and
            // the flags are compared directly.
            IsDirty = string.Compare(Name, _nameOrig, StringComparison.InvariantCulture) != 0 ||
                      string.Compare(Email, _emailOrig, StringComparison.InvariantCultureIgnoreCase) != 0 ||
                      string.Compare(Company, _companyOrig, StringComparison.InvariantCulture) != 0 ||
                      string.Compare(CountryCode, _countryCodeOrig, StringComparison.InvariantCulture) != 0 ||
                      EmailProductInfo != _emailProductInfoOrig ||
                      EmailExcelTips != _emailExcelTipsOrig;
        }

        private string GetXml()
        {
            // The root element is SRS1CSRegInfo itself, without the Root wrapper described above.
            // Both readers search with Descendants, so either layout loads. The flags are written
            // as "true" or "false".
            var xdoc = new XDocument(
                new XElement(_CSRS1CSRegInfo,
                             new XElement(_CName, Name),
                             new XElement(_CEmail, Email),
                             new XElement(_CCompany, Company),
                             new XElement(_CCountryCode, CountryCode),
                             new XElement(_CEmailProductInfo, EmailProductInfo),
                             new XElement(_CEmailDataFitTipsAndNewsletter, EmailExcelTips)
                    )
                );

            xdoc.Declaration = new XDeclaration("1.0", "UTF-8", null);

            var sb = new StringBuilder();

            using (var sw = new Utf8StringWriter(sb))
            {
                xdoc.Save(sw);
            }

            return sb.ToString();
        }

        private string GetChildValFromXElem(XElement elem, string childKeyName)
        {
            var ret = string.Empty;
            try
            {
                // Descendants searches at every depth, so a nested element with the same name also
                // matches. Only the first match in document order is used.
                var el = elem.Descendants(childKeyName).FirstOrDefault(i => true);
                if (el != null)
                {
                    ret = el.Value;
                }
            }
            catch { }

            return ret;
        }
        #endregion
    }

}
