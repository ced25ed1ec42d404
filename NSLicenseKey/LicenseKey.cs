/*
 * Holds the state of a license key: its text and checksum text, their decrypted forms, company,
 * client, product, version, quantity, dates and status flags. The fields are exposed only through
 * read-only properties, so callers can read these values but cannot assign any of them.
 */
using System;

namespace NSLicenseKey
{
    public partial class LicenseKey
    {
        private const int BASE_CALCUL_QTY = 36;
        private const int FIELD_VER_LIC = 1;
        private const int FIELD_CLIENT = 4;
        private const int FIELD_PRODUCT = 2;
        private const int FIELD_VER_PROD = 2;
        private const int FIELD_QTY = 4;
        private const int FIELD_DATE_CR = 3;
        private const int FIELD_DATE_END = 3;
        private const int MAX_ALGO = 12;
        private const int MAX_LG_CLE = 50;
        private const int MAX_CARAC = 36;

        /// <summary>
        /// Until assigned, every string field here is null, so the string properties return null.
        /// </summary>
        private string _Company;
        private string _EndPeriod;
        /// <summary>
        /// Each bool flag starts false, so Exists, IsValid, HasExpired and the version flags all
        /// read false until set.
        /// </summary>
        private bool _exists;
        private bool _isValid;
        private bool _hasExpired;
        private bool _isDemo;
        /// <summary>
        /// Both DateTime fields start at DateTime.MinValue, so DateCreated and DateEnded report
        /// that value until set.
        /// </summary>
        private DateTime m_dtDateCreatedKey;
        private DateTime m_dtDateEndKey;
        private bool _isCorporate;
        private bool _isAdmin;
        private int m_LicenseType;
        private string m_IDClient;
        private int m_ProductNum;
        private string m_szVersion;
        private string m_szQuantity;
        private string m_LicenseKey;
        private string m_LicenseKeyCRC;
        private string m_DecryptedLicenseKey;
        private string m_DecryptedLicenseKeyCRC;

        public string Company
        {
            get { return _Company; }
        }

        public string EndPeriod
        {
            get { return _EndPeriod; }
        }

        public string TheLicenseKey
        {
            // The stored string is returned directly; strings are immutable, so a caller cannot
            // alter the key through it.
            get { return m_LicenseKey; }
        }

        public string TheLicenseKeyCRC
        {
            get { return m_LicenseKeyCRC; }
        }

        public bool Exists
        {
            get { return _exists; }
        }

        public bool IsValid
        {
            get { return _isValid; }
        }

        public bool HasExpired
        {
            get { return _hasExpired; }
        }

        public bool IsDemoVersion
        {
            get { return _isDemo; }
        }

        public bool IsCorporateVersion
        {
            get { return _isCorporate; }
        }

        public bool IsAdminVersion
        {
            get { return _isAdmin; }
        }

        public string IDClient
        {
            get { return m_IDClient; }
        }

        public string Version
        {
            get { return m_szVersion; }
        }

        public string Quantity
        {
            get { return m_szQuantity; }
        }

        public int ProductNumber
        {
            get { return m_ProductNum; }
        }

        public DateTime DateCreated
        {
            // DateTime is a struct, so the caller receives a copy and cannot change the stored
            // date.
            get { return m_dtDateCreatedKey; }
        }

        public DateTime DateEnded
        {
            get { return m_dtDateEndKey; }
        }
    }
}
