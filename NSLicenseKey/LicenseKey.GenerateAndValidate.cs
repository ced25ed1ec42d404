using System;
using System.Data;
using System.Windows.Forms;

namespace NSLicenseKey
{
	/// <summary>
	/// LicenseKey is used for creating, checking and verifying a License Key 
	/// </summary>
	public partial class LicenseKey
	{
		#region members

		// Default License Key Type
		public enum LicenseKeyType {SINGLE_USER = 0, CORPORATE = 4, ADMIN = 8}

		#endregion

		#region Constructor
		/// <summary>
		/// Create a new License Key based on the passed parameters
		/// </summary>
		/// <param name="LicenseType">type of the license
		/// <br></br>0-SINGLE_USER</param>
		/// <param name="Company">the company benefiting of this license key</param>
		/// <param name="Name">the name of the submitter of the license key</param>
		/// <param name="Reseller">the name of the reseller if any</param>
		/// <param name="IDClient">the ID of the client</param>
		/// <param name="ProductNum">the Product Number</param>
		/// <param name="Product">the product associated to this license key</param>
		/// <param name="Version">the version of the product benefiting of this license key</param>
		/// <param name="Quantity">the quantity of license given</param>
		/// <param name="DateEnd">the expiration date</param>
		public LicenseKey(int LicenseType, string Company, string Name, string Reseller, string IDClient,
						  int ProductNum, string Product, string Version, string Quantity,
						  DateTime DateEnd)
		{
			m_LicenseType	= LicenseType;
			_Company		= Company;
			m_IDClient		= IDClient;
			m_ProductNum	= ProductNum;
			m_szVersion		= Version;
			m_szQuantity	= Quantity;
			m_dtDateEndKey	= DateEnd;
		}

		#endregion

		#region GenerateLicenseKeyDemo
		/// <summary>
		/// This method is called to generate a valid DEMO license key
		/// </summary>
		/// <param name="TargetDir">The directory where the XML file containing the license key will be stored</param>
		/// <param name="ProductNumber">The Number of the product</param>
		/// <param name="m_szVersion">The minimum version of the product for which this license key is valid</param>
		/// <returns>LIC_ERR_NO_ERROR if OK, error code otherwise</returns>
		public int GenerateLicenseKeyDemo(string	TargetDir,
										  int		ProductNumber,
										  string	m_szVersion)
		{
			return GenerateLicenseKeyDemo(TargetDir, ProductNumber, m_szVersion, 0);
		}

		/// <summary>
		/// This method is called to generate a valid DEMO license key
		/// </summary>
		/// <param name="TargetDir">The directory where the XML file containing the license key will be stored</param>
		/// <param name="ProductNumber">The Number of the product</param>
		/// <param name="m_szVersion">The minimum version of the product for which this license key is valid</param>
		/// <param name="iLicenseType">The type of the license</param>
		/// <returns>LIC_ERR_NO_ERROR if OK, error code otherwise</returns>
		public int GenerateLicenseKeyDemo(string	TargetDir,
										  int		ProductNumber,
										  string	m_szVersion,
										  int		iLicenseType)
		{
			int				licenseerror = 0;
			string			szCompanyName,
							szLicenseKeyVersion,
							szLicenseKeyQty;
			string			szProductNumber = ConvertIntoString(ProductNumber.ToString(), 1);
			string			szLicenseKeyDateStart = ConvertIntoString(System.DateTime.Now, 0);
			string			szLicenseKeyDateEnd = ConvertIntoString(System.DateTime.Now.AddDays(30), 0);

			licenseerror = LicenseKeyError.LICENSEKEY_NO_ERROR;
			szCompanyName = "DEMO";

			/* Convert minim version */
			szLicenseKeyVersion = ConvertIntoString(m_szVersion, 0);			

			/* Convert the quantity */
			szLicenseKeyQty = "ZZZZ";

			licenseerror = GenerateLicenseKey(iLicenseType,
											  szCompanyName,
											  szProductNumber,
											  szLicenseKeyVersion,
											  szLicenseKeyQty,
											  szLicenseKeyDateStart,
											  szLicenseKeyDateEnd);
			if(licenseerror == LicenseKeyError.LICENSEKEY_NO_ERROR)
			{
				licenseerror = LicenseXMLFile.SaveLicenseXML(TargetDir, szCompanyName, m_LicenseKey, m_LicenseKeyCRC);
			}
			return licenseerror;
		}
		#endregion			

		#region GenerateLicenseKey()
		/// <summary>
		/// Generate a License Key
		/// </summary>
		/// <returns>LIC_ERR_NO_ERROR if OK, error code otherwise</returns>
		public int GenerateLicenseKey()
		{	
			string szVersion;
			string szQuantity;

			/* Convert the PRODUCT NUMBER to string */
			string szProductNumber = ConvertIntoString(m_ProductNum.ToString(), 1);	
		
			/* Convert the LicneseKey dates to string */
			string szLicenseKeyDateStart = ConvertIntoString(System.DateTime.Now, 0);
			string szLicenseKeyDateEnd = ConvertIntoString(m_dtDateEndKey, 0);

			/* Convert the version */
			szVersion = ConvertIntoString(m_szVersion, 0);

			/* Convert the quantity */
			szQuantity = ConvertIntoString(m_szQuantity, 2);

			return GenerateLicenseKey(m_LicenseType, m_IDClient, szProductNumber, szVersion, szQuantity, szLicenseKeyDateStart, szLicenseKeyDateEnd);
		}

		/// <summary>
		/// Generate a License Key
		/// </summary>
		/// <returns>LIC_ERR_NO_ERROR if OK, error code otherwise</returns>
		public int GenerateLicenseKey(int		iLicenseType,
									  string	IDClient,
									  string	ProdNumConverted,
									  string	szVersion,
									  string	szQuantity,
									  string	szDateNow,
									  string	szDateEnd)
		{						
			int		licenseerror = 0;
			string	szLK, szEncryptedLK = "",
					szLKCRC, szEncryptedLKCRC = "";

			/* Generate License Key */
			szLK =	ConvertIntoString(iLicenseType.ToString(), 3) + 
					IDClient + ProdNumConverted + szVersion + szQuantity + szDateNow + szDateEnd;

			/* Encrypt the license Key */
			licenseerror = EncryptLicenseKey(szLK, ref szEncryptedLK);
			if(licenseerror == LicenseKeyError.LICENSEKEY_NO_ERROR)
			{							
				/* License Key value */
				m_LicenseKey = szEncryptedLK;
				iLicenseType++;

				/* Generate License Key CRC */
				szLKCRC =	ConvertIntoString(iLicenseType.ToString(), 3) + 
							IDClient + ProdNumConverted + szVersion + szQuantity + szDateNow + szDateEnd;

				/* Encrypt LK */
				licenseerror = EncryptLicenseKey(szLKCRC, ref szEncryptedLKCRC);
				if(licenseerror == LicenseKeyError.LICENSEKEY_NO_ERROR)
				{
					m_LicenseKeyCRC = szEncryptedLKCRC;
				}
			}
			return licenseerror;
		}

		#endregion

		#region EncryptDecryptLK()
		/// <summary>
		/// This method is called to encrypt the give string
		/// </summary>
		/// <param name="szUnencryptedKey">The string to encrypt</param>
		/// <param name="szKeyEncrypted">The encrypted output string</param>
		/// <returns>LIC_ERR_NO_ERROR if OK, error code otherwise</returns>
		protected int EncryptLicenseKey(string		szUnencryptedKey,
										ref string	szKeyEncrypted)
		{
			char[]	szKeyEncrypt;
			char[]	szKeyEncrypt_Permut;
			int		lkLen, i, j;
			Int64	Somme = 0;
			int		iTypeCryptage = 0;

			if(szUnencryptedKey.Length == 0)
				return LicenseKeyError.KEY_INVALID_SYNTAXE;
			
			lkLen = szUnencryptedKey.Length;
			szKeyEncrypt = new char[lkLen+2];
			szKeyEncrypt_Permut = new char[lkLen+2];
												
			if(szUnencryptedKey[0] >= '0' && szUnencryptedKey[0] <= '9') 
				iTypeCryptage = szUnencryptedKey[0] - '0';
			else if(szUnencryptedKey[0] >= 'A' && szUnencryptedKey[0] <= 'Z') 
				iTypeCryptage = szUnencryptedKey[0] - 'A' + 10;
			else iTypeCryptage = MAX_ALGO;

			if(iTypeCryptage >= MAX_ALGO)
				return LicenseKeyError.KEY_INVALID_SYNTAXE;

			for(i = 0;i < lkLen; i++)
			{
				for(j = 0; j < 36; j++)
				{
					if((i == 0 && tabCrypt[0,i,j] == szUnencryptedKey[i]) || (i != 0 && tabCrypt[iTypeCryptage, i, j] == szUnencryptedKey[i]))
					{
						if(j <= 9)
							szKeyEncrypt[i] = (char)('0' + j);					
						else 
							szKeyEncrypt[i] = (char)('A' + j - 10);							
						break;
					}
				}
				if(j >= 36) 
					return LicenseKeyError.KEY_INVALID_SYNTAXE;
			}


			Somme = 0;
			for (i = 0; i < lkLen; i++)
			{
				if (szKeyEncrypt[i] < 'A')
					Somme +=(szKeyEncrypt[i] - '0');
				else 
					Somme +=(szKeyEncrypt[i] - 'A' + 10);
			}
			Somme = Somme % 36;

			if (Somme < 10)
				szKeyEncrypt[lkLen] = (char)(Somme + '0');
			else Somme = (szKeyEncrypt[lkLen] = (char)(Somme + 'A' - 10));

			for (i = 0; i < lkLen+1; i++)
				szKeyEncrypt_Permut [i] = szKeyEncrypt[tabInverse[i]];

			szKeyEncrypted = "";
			
			for (i = 0; i < szKeyEncrypt_Permut.Length; i++)
			{
				if (szKeyEncrypt_Permut[i] != '\0')
					szKeyEncrypted += szKeyEncrypt_Permut[i];
			}

			return LicenseKeyError.LICENSEKEY_NO_ERROR;
		}

		/// <summary>
		/// This method is called to decrypt the given string
		/// </summary>
		/// <param name="szEncryptedKey">The string to decrypt</param>
		/// <param name="szKeyDecrypted">The decrypted output string</param>
		/// <returns>LIC_ERR_NO_ERROR if OK, error code otherwise</returns>
		public int DecryptLicenseKey(string		szEncryptedKey,
									 ref string	szKeyDecrypted)
		{	
			int		lkLen;
			int		iTypeCryptage = 0;
			int		iInd = 0;
			int		iCharNum = 0;
			Int64	Somme = 0;
			char[]	szKeyReadable_Permut;
			char[]	szKeyReadable;
			

			if(szEncryptedKey.Length == 0)
				return LicenseKeyError.KEY_INVALID_SYNTAXE;


			lkLen = szEncryptedKey.Length;
			szKeyReadable_Permut = new char[lkLen+1];
			szKeyReadable = new char[lkLen+1];

			/* Compute the permutations */
			for (int i = 0; i < lkLen; i++)
				szKeyReadable_Permut[tabInverse[i]] = szEncryptedKey[i];
								
			for (int i = 0; i < (lkLen-1); i++)
			{
				if (szKeyReadable_Permut[i] < 'A')
					Somme +=(szKeyReadable_Permut[i] - '0');
				else 
					Somme +=(szKeyReadable_Permut[i] - 'A' + 10);
			}
			Somme = Somme % 36;

			if (Somme < 10)
			{
				if (Somme != (szKeyReadable_Permut[19] - '0'))
					return LicenseKeyError.KEY_INVALID_SYNTAXE;
			}
			else if (Somme != (szKeyReadable_Permut[19] - 'A' + 10))
				return LicenseKeyError.KEY_INVALID_SYNTAXE;

			for (int i = 0; i < (lkLen - 1); i++)
			{
				if (szKeyReadable_Permut[i] >= '0' && szKeyReadable_Permut[i] <= '9')
					iCharNum = szKeyReadable_Permut[i] - '0';
				else if (szKeyReadable_Permut[i] >= 'A' && szKeyReadable_Permut[i] <= 'Z')
					iCharNum = szKeyReadable_Permut[i] - 'A' + 10;
				else
					return LicenseKeyError.KEY_INVALID_SYNTAXE;
			
				szKeyReadable[i] = tabCrypt[iTypeCryptage, i, iCharNum];

				if (i == 0)
				{
					if (szKeyReadable[i] >= '0' && szKeyReadable[i] <= '9')
						iTypeCryptage = szKeyReadable[i] - '0';
					else if (szKeyReadable[i] >= 'A' && szKeyReadable[i] <= 'Z')
						iTypeCryptage = szKeyReadable[i] - 'A' + 10;
					else 
						iTypeCryptage = MAX_ALGO;

					if (iTypeCryptage >= MAX_ALGO)
						return LicenseKeyError.KEY_INVALID_SYNTAXE;
				}
			}
			szKeyDecrypted = "";

			for (int i = 0; i  < szKeyReadable.Length; i++)
			{
				if (szKeyReadable[i] != '\0')
					szKeyDecrypted += szKeyReadable[i];
			}

			return LicenseKeyError.LICENSEKEY_NO_ERROR;
		}
		#endregion

		#region ExtractValuesFromLicenseKey
		/// <summary>
		/// This method is used to extract values like type, ID, Version, Date also start and end date
		/// from the license key
		/// </summary>
		/// <param name="DescryptedLK">The license key</param>
		/// <returns>LIC_ERR_NO_ERROR if OK, error code otherwise</returns>
		public int ExtractValuesFromLicenseKey(string DescryptedLK)
		{
      
			if(DescryptedLK.Length == 0) 
				return LicenseKeyError.KEY_INVALID_SYNTAXE;

			/* CHAR 0: Type */
			try
			{
				m_LicenseType = ConvertLicenseTypeToInt(DescryptedLK.Substring(0, 1));
			}
			catch(System.FormatException)
			{
				return LicenseKeyError.KEY_INVALID_SYNTAXE;
			}

			switch(m_LicenseType)
			{
				case 0:		// Single user demo
					_isDemo			= true;		
					_isCorporate	= false;							
					_isAdmin		= false;
					break;

				case 2:		// Single user
					_isDemo			= false;		
					_isCorporate	= false;							
					_isAdmin		= false;
					break;

				case 4:		// Corporate demo
					_isDemo			= true;		
					_isCorporate	= true;							
					_isAdmin		= false;
					break;

				case 6:		// Corporate
					_isDemo			= false;		
					_isCorporate	= true;							
					_isAdmin		= false;
					break;

				case 8:		// Admin demo
					_isDemo			= true;		
					_isCorporate	= false;							
					_isAdmin		= true;
					break;

				case 10:		// Admin
					_isDemo			= false;		
					_isCorporate	= false;							
					_isAdmin		= true;
					break;
				
				default:
					return LicenseKeyError.KEY_INVALID_SYNTAXE;
			}

			/* CHAR 1-5: Client ID */
			m_IDClient		 = DescryptedLK.Substring(1, 4);

			/* CHAR 5-6: Product Num */
			try
			{
				m_ProductNum = Int32.Parse(DescryptedLK.Substring(5, 2));
			}
			catch(System.FormatException)
			{
				return LicenseKeyError.KEY_INVALID_SYNTAXE;
			}

			/* CHAR 7-9: Version */
			m_szVersion		 = ConvertIntoVersion(DescryptedLK.Substring(7, 2));

			/* CHAR 9-13: Quantity */
			m_szQuantity	 = ConvertIntoQuantity(DescryptedLK.Substring(9, 4)).ToString();

			/* CHAR 13-16: Creation Date */
			try
			{
				m_dtDateCreatedKey = ConvertIntoDate(DescryptedLK.Substring(13, 3));
			}
			catch(System.Data.InvalidExpressionException)
			{
				return LicenseKeyError.KEY_INVALID_SYNTAXE;
			}

			/* CHAR 16-19: End Date */
			try
			{
				m_dtDateEndKey = ConvertIntoDate(DescryptedLK.Substring(16));
			}
			catch(System.Data.InvalidExpressionException)
			{
				return LicenseKeyError.KEY_INVALID_SYNTAXE;
			}

			return LicenseKeyError.LICENSEKEY_NO_ERROR;
		}
		#endregion
		
		#region LicenseKeyValidator()
		/// <summary>
		/// Validate a license key based on the location of the LicenseXML file.
		/// </summary>
		/// <returns>LIC_ERR_NO_ERROR if license key is valid, error code otherwise</returns>
		public int LicenseKeyValidator()
		{
			return LicenseKeyValidator(false, string.Empty);
		}

		/// <summary>
		/// Validate a license key based on the location of the LicenseXML file.
		/// </summary>
		/// <param name="DisplayMessage">Indicates if a message will be displayed
		/// or not</param>
		/// <returns>LIC_ERR_NO_ERROR if license key is valid, error code otherwise</returns>
		public int LicenseKeyValidator(bool DisplayMessage)
		{
			return LicenseKeyValidator(DisplayMessage, string.Empty);
		}

		/// <summary>
		/// Validate a license key based on the location of the LicenseXML file.
		/// </summary>
		/// <param name="Path">the location of the License XML file where the
		/// license key and its CRC are stored</param>
		/// <returns>LIC_ERR_NO_ERROR if license key is valid, error code otherwise</returns>
		public int LicenseKeyValidator(string Path)
		{
			return LicenseKeyValidator(false, Path);
		}

		/// <summary>
		/// Validate a license key based on the location of the LicenseXML file.
		/// </summary>
		/// <param name="DisplayMessage">Indicates if a message will be displayed
		/// or not</param>
		/// <param name="Path">the location of the License XML file where the
		/// license key and its CRC are stored</param>
		/// <returns></returns>
		public int LicenseKeyValidator(bool DisplayMessage, string Path)
		{
			int				LicenseKeyError = NSLicenseKey.LicenseKeyError.LICENSEKEY_NO_ERROR;
			string			str = string.Empty;
			LicenseXMLFile	LicenseXML;

			/* Validate the field */
			if(Path.Equals(string.Empty))			
				str = this.GetType().Module.FullyQualifiedName.Substring(0, this.GetType().Module.FullyQualifiedName.Length - this.GetType().Module.Name.Length - 1);
			else
				str = Path;

			LicenseXML = LicenseXMLFile.LoadLicenseXML(str);
			if(LicenseXML !=null)
			{
				_exists			= true;
				_Company		= LicenseXMLFile.LicenseKey.currentCompany;
				m_LicenseKey	= LicenseXMLFile.LicenseKey.currentLK;
				m_LicenseKeyCRC = LicenseXMLFile.LicenseKey.currentLKCRC;
				
				// Decrypt the license key
				LicenseKeyError = DecryptLicenseKey(m_LicenseKey, ref m_DecryptedLicenseKey);
				if(LicenseKeyError == NSLicenseKey.LicenseKeyError.LICENSEKEY_NO_ERROR)
				{
					LicenseKeyError = DecryptLicenseKey(m_LicenseKeyCRC, ref m_DecryptedLicenseKeyCRC);
					if(LicenseKeyError == NSLicenseKey.LicenseKeyError.LICENSEKEY_NO_ERROR)
					{
						/* Parse the license Key */
						LicenseKeyError = ExtractValuesFromLicenseKey(m_DecryptedLicenseKey);
						if(LicenseKeyError == NSLicenseKey.LicenseKeyError.LICENSEKEY_NO_ERROR)
						{									
							// Set strings
							_EndPeriod		= m_dtDateEndKey.GetDateTimeFormats()[0];

							// Initialize the variables
							switch(m_LicenseType)
							{
								case 0:		// DONT use LicenseKeyType
								case 1:
									_isDemo					= true;	
									_isCorporate			= false;							
									_isAdmin				= false;
									break;
								case 2:
								case 3:
									_isDemo					= false;		
									_isCorporate			= false;							
									_isAdmin				= false;
									break;
								case 4:
								case 5:	
									_isDemo					= true;		
									_isCorporate			= true;							
									_isAdmin				= false;
									break;
								case 6:
								case 7:		
									_isDemo					= false;		
									_isCorporate			= true;							
									_isAdmin				= false;
									break;
								case 8:	
								case 9:		
									_isDemo					= true;		
									_isCorporate			= false;							
									_isAdmin				= true;
									break;
								case 10:	
								case 11:
									_isDemo					= false;		
									_isCorporate			= false;							
									_isAdmin				= true;
									break;
							}
									
							// Validate the license keys
							LicenseKeyError = ValidateLicenseKeys(m_DecryptedLicenseKey, m_DecryptedLicenseKeyCRC);
							if(LicenseKeyError == NSLicenseKey.LicenseKeyError.LICENSEKEY_NO_ERROR)
							{								
								// License key is valid
								_isValid		= true;

								// Validate the date
								if(m_dtDateCreatedKey > DateTime.Now)
								{
									// The creation date is superior than now
									_isValid = false;
									LicenseKeyError = NSLicenseKey.LicenseKeyError.DATE_INVALID;
									if(DisplayMessage)
										MessageBox.Show(NSLicenseKey.LicenseKeyError.ERROR_KEY_INVALID, "LicenseKey",
										MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
								else
								{
									if(m_dtDateEndKey < DateTime.Now)
									{										
										/* License key has expired */
										if(IsDemoVersion)						
											LicenseKeyError = NSLicenseKey.LicenseKeyError.DATE_EXPIRED;
										else
											LicenseKeyError = NSLicenseKey.LicenseKeyError.LICENSEKEY_NO_ERROR; 
									}
									else
									{
										LicenseKeyError = NSLicenseKey.LicenseKeyError.LICENSEKEY_NO_ERROR;
									}
								}													
							}
							else
							{
								_isValid	= false;								
								if(DisplayMessage)
								{
									if(LicenseKeyError == NSLicenseKey.LicenseKeyError.KEY_INVALID_SYNTAXE)
										MessageBox.Show(NSLicenseKey.LicenseKeyError.ERROR_KEY_INVALID, "LicenseKey",
										MessageBoxButtons.OK, MessageBoxIcon.Error);
									else if(LicenseKeyError == NSLicenseKey.LicenseKeyError.KEY_DIFFERENT)
										MessageBox.Show(NSLicenseKey.LicenseKeyError.ERROR_NOT_VALIDATED, "LicenseKey",
										MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
								_isValid = false;
							}

							if(IsValid == true)
							{
								if(IsDemoVersion && LicenseKeyError == NSLicenseKey.LicenseKeyError.DATE_EXPIRED)
								{
									if(DisplayMessage)
										MessageBox.Show(NSLicenseKey.LicenseKeyError.ERROR_KEY_EXPIRED, "LicenseKey",
											MessageBoxButtons.OK, MessageBoxIcon.Error);
								
									_hasExpired	= true;
								}
								else
								{
									_hasExpired	= false;
								}
							}
						}
						else
						{
							if(DisplayMessage)
								MessageBox.Show(NSLicenseKey.LicenseKeyError.ERROR_KEY_INVALID, "LicenseKey",
								MessageBoxButtons.OK, MessageBoxIcon.Error);
							_isValid	= false;
						}
					}
					else
					{
						if(DisplayMessage)
							MessageBox.Show(NSLicenseKey.LicenseKeyError.ERROR_KEY_INVALID, "LicenseKey",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						_isValid	= false;

					}
				}
				else
				{
					if(DisplayMessage)
						MessageBox.Show(NSLicenseKey.LicenseKeyError.ERROR_KEY_INVALID, "LicenseKey",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					_isValid	= false;
				}
			}
			else
			{
				if(DisplayMessage)
				{
					string szMsg =	NSLicenseKey.LicenseKeyError.ERROR_LICENSE_XML_NOT_EXISTS;
					szMsg	= szMsg.Replace("%f", LicenseXMLFile.LicenseFilename);
					szMsg	= szMsg.Replace("%p", str);
					MessageBox.Show(szMsg, "LicenseKey",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				_exists		= false;
			}
			return LicenseKeyError;		
		}
		#endregion
		
		#region VerifyVersion

		/// <summary>
		/// Verify if the versions passed as parameter it's valid for the current license key verified
		/// end verified the end date for DEMO license key
		/// </summary>
		/// <param name="VersionToCheck">string representing the version of the product (1.0, 2.1, 5.6)</param>
		/// <returns>LicenseKeyError: 3, if the version is different and invalid for the license key validated, 
		/// 0 if the version is equal or higher, and error code otherwise</returns>
		public int ValidateVersion(string VersionToCheck) 
		{
			int VersionEqualCriteria = 0;

			VersionEqualCriteria = VersionToCheck.CompareTo(m_szVersion);
			if(m_LicenseType == 0 || m_LicenseType == 4 || m_LicenseType == 8)				/* If it's a DEMO license key, version must be exactly the same!!!*/
			{
				if(VersionEqualCriteria == 0)					/* Versions are equal */
					return LicenseKeyError.KEY_VERSION_EQUAL;		/* Return an error code */
				if(VersionEqualCriteria < 0)					/* Versions are different, with The current version inferior to the already installed version */
					return LicenseKeyError.KEY_DIFFERENT_INFERIOR;	/* Return an error code */
				if(VersionEqualCriteria > 0)					/* Versions are different, with The current version superior to the already installed version */
					return LicenseKeyError.LICENSEKEY_NO_ERROR;

			}
			else if(m_LicenseType == 2 || m_LicenseType == 6 || m_LicenseType == 10)		/* if it's not a demo version check the date for validity */
			{
				if(VersionEqualCriteria == 0)					/* Versions are the same */
					return LicenseKeyError.LICENSEKEY_NO_ERROR;
				else
				{
					if(m_dtDateEndKey > DateTime.Now)
						return LicenseKeyError.DATE_EXPIRED;
					else
						return LicenseKeyError.LICENSEKEY_NO_ERROR;
				}
			}
			return VersionEqualCriteria;
		}
		#endregion

		#region private methods
		#region ValidateLicenseKeys
		private int ValidateLicenseKeys(string LK, string LKCRC)
		{
			int int_ReturnedError = NSLicenseKey.LicenseKeyError.LICENSEKEY_NO_ERROR;
			if(LK.Length == 0 || LKCRC.Length == 0)
				int_ReturnedError = NSLicenseKey.LicenseKeyError.KEY_INVALID_SYNTAXE;
			else
			{
				if(!LK.Substring(1,13).Equals(LKCRC.Substring(1,13)))
					int_ReturnedError = NSLicenseKey.LicenseKeyError.KEY_DIFFERENT;
			}
						
			return int_ReturnedError;
		}
		#endregion

		#region ConvertIntoDate
		/// <summary>
		/// Convert a string type date to a DateTime object
		/// </summary>
		/// <param name="szDate">A string containing the date to convert</param>
		/// <returns>The DateTime Object</returns>
		private DateTime ConvertIntoDate(string szDate)
		{
			char c;
			int iDay, iMonth, iYear;
			iDay = 0;
			iMonth = 0;
			iYear = 0;

			if(szDate.Length > 0)
			{
				/* Convert the day */
				c = szDate[0];
				if (c < 'A')
					iDay = c - '0';
				else
					iDay = c - 'A' + 10;
				
				if (iDay < 0 || iDay > 31)
					throw new InvalidExpressionException();

				/* Convert the month */
				c = szDate[1];
				if (c < 'A')
					iMonth = c - '0';
				else
					iMonth = c - 'A' + 10;

				iMonth++;

				if (iMonth < 0 || iMonth > MAX_ALGO)
					throw new InvalidExpressionException();

				/* Convert the year */
				c = szDate[2];
				if (c < 'A')
					iYear = c - '0' + 2000;
				else
					iYear = c - 'A' + 10 + 2000;
			}

			return new DateTime(iYear, iMonth, iDay);
		}
		#endregion
		
		#region ConvertIntoVersion()
		/// <summary>
		/// Convert a string to a version displayable for a user
		/// </summary>
		/// <param name="szVersionToConvert">A string containing the number of the sofware version 
		/// (ex: 3.5.0.3 => 30:53:03)</param>
		/// <returns>A string containing the version desplayable (ex: 30:53:03 => 3.5.0.3)</returns>
		private string ConvertIntoVersion(string szVersionToConvert)
		{
			char c;
			string szVersion = "";

			if(szVersionToConvert.Length > 0)
			{
				c = szVersionToConvert[0];
				if (c < 'A')
					szVersion = c.ToString();
				else 
					szVersion = (c - 'A' + '0').ToString();
				szVersion += ".";

				c = szVersionToConvert[1];
				if (c < 'A')
					szVersion += c.ToString();
				else 
					szVersion += (c - 'A' + '0').ToString();
			}

			return szVersion;
		}
		#endregion

		#region ConvertIntoQuantity()
		/// <summary>
		/// This method allow to convert a string based on base 36 into a UInt32 based on base 10
		/// </summary>
		/// <param name="strQty">string to convert</param>
		/// <returns>value of the string converted in UInt32 (0-1679616)</returns>
		/// <remarks>Care the convertion must be done in a string of 4 characters</remarks>
		private int ConvertIntoQuantity(string strQty)
		{
			int Num = 0;
			char c;
			string tempStr = strQty;

			/* Need to output the last 4 characters */
			for(int i = 0; i < strQty.Length - 1; i++)
			{
				if(tempStr.Substring(0,1).Equals("0"))
					tempStr = tempStr.Remove(0,1);
			}

			if(tempStr.Equals("ZZZZ"))
				return -1;

			for (int i=0; i < tempStr.Length; i++)
			{
				c = tempStr.ToCharArray()[i];
				if (c < 'A')
					Num += (int)(Int32.Parse(c.ToString()) * Math.Pow(36, tempStr.Length - 1 - i));
				else
				{
					c = (char)(c - 'A' + 10);
					Num += (int)(c * Math.Pow(36, (tempStr.Length -1 - i)));
				}
			}
			
			return Num;
		}
		#endregion

		#region ConvertLicenseTypeToInt()
		/// <summary>
		/// This method allow to convert a string based on base 36 into a UInt32 based on base 10
		/// </summary>
		/// <param name="LicType">license type to convert</param>
		/// <returns>license type converted in UInt32 (0 or more)</returns>
		private int ConvertLicenseTypeToInt(string LicType)
		{
			int				iResult = -1;
			char			c;

			c = LicType.ToCharArray()[0];
			if(c < 'A')
				iResult = Int32.Parse(c.ToString());
			else
				iResult = Int32.Parse((c - 'A' + 10).ToString());

			return iResult;
		}
		#endregion

		#region ConvertIntoString()
		/*
		 *  Called to convert value into a string format ready to be 
		 *  concatened with the license key
		 *
		 *  @Param
		 *      uObjToConvert: object to convert
		 *				+ if object is a string it will be transform in a string with two
		 *				  numbers : ex: 3.5 will be 3:5
		 *		iType: type of conversion
		 *				0-> object is a string
		 *				1-> object is a number
		 *				2-> object is an unsigned long
		 *				3-> object is a license type: ADMIN, CORPORATE, SINGLE_USER, SINGLE_USER_DEMO
		 */
		protected string ConvertIntoString(object objToConvert, int iType)
		{
			/* Initialisation of the parameters */
			char[]		szValue = new char[4];

			/* Search for the type of the object passed */
			switch(objToConvert.GetType().ToString())
			{
				case "System.DateTime":
					/* its a date */
					DateTime	dtDate = ((DateTime)objToConvert);

					if(dtDate.Day < 10)
						szValue[0] = char.Parse(dtDate.Day.ToString());
					else
						szValue[0] = (char)(dtDate.Day - 10 + 'A');

					if(dtDate.Month - 1 < 10)
						szValue[1] = (char)(dtDate.Month - 1 + '0');
					else
						szValue[1] = (char)(dtDate.Month - 1 - 10 + 'A');

					if(dtDate.Year - 2000 < 10)
						szValue[2] = (char)(dtDate.Year - 2000 + '0');
					else
						szValue[2] = (char)(dtDate.Year - 2000 - 10 + 'A');
					break;
				case "System.String":
					/* its a string */
					String			strMsg = ((string)objToConvert);
					switch(iType)
					{
						case 0:
							/* iType = string */					
							if(strMsg.Length < 3)
							{								
								if(strMsg[0] < 'A') 
									szValue[0] = strMsg[0];
								else
									szValue[0] = (char)(strMsg[0] - '0' + 'A');

								szValue[1] = '0';
								break;								
							}
							
							if(strMsg.Length < 3)
								break;

							int		iVersionMaj, iVersionMin, iPos, iPos2;

							iVersionMaj = 0; iVersionMin = 0; iPos = 0; iPos2 = 0;
													
							iPos = strMsg.IndexOf(".");
							if(iPos == -1)
								break;
							
							iVersionMaj = Int32.Parse(strMsg.Substring(0, iPos));
							if (iVersionMaj < 10) 
								szValue[0] = char.Parse(iVersionMaj.ToString());
							else 
								szValue[0] = (char)(iVersionMaj - 10 + 'A');
							
							iPos2 = strMsg.IndexOf(".", iPos + 1);
							if(iPos2 != -1)
								iVersionMin = Int32.Parse(strMsg.Substring(iPos + 1, iPos2 - iPos - 1));
							else
								iVersionMin = Int32.Parse(strMsg.Substring(iPos + 1));

							if (iVersionMin < 10) 
								szValue[1] = char.Parse(iVersionMin.ToString());
							else 
								szValue[1] = (char)(iVersionMin - 10 + 'A');
								
							break;
						case 1:						
							if(strMsg.Length == 1)
							{
								szValue[0] = (char)('0');
								if(strMsg[0] < 'A')
									szValue[1] = strMsg[0];	
								else 
									szValue[1] = (char)(strMsg[0] - '0' + 'A');

								break;
							}

							if(strMsg[0] < 'A')
								szValue[0] = strMsg[0];						
							else 
								szValue[0] = (char)(strMsg[0] - '0' + 'A');						
							
							if(strMsg[1] < 'A')
								szValue[1] = strMsg[1];						
							else 
								szValue[1] = (char)(strMsg[1] - '0' + 'A');						
							
							break;

						case 2:
							/* iType double -> 4 char */
							string sztemp = "";															
							long longValue;
							int i;

							if(strMsg.Equals("-1"))
							{
								for(i = 0; i < 4; i++)							
									sztemp += "Z";							
							}
							else
							{
								longValue = Int32.Parse(strMsg);
								if(longValue == 0)
									sztemp = "0";

								while (longValue != 0)
								{
									if ((longValue % 36) < 10) 
										sztemp = (char)(longValue % 36 + '0') + sztemp;
									else 
										sztemp = (char)(longValue % 36 - 10 + 'A') + sztemp;

									longValue /= 36;
								}
								while (sztemp.Length < 4)
									sztemp = '0' + sztemp;							
							}

							if (sztemp.Length == 4)
								szValue = sztemp.ToCharArray();

							break;						
						case 3:
							// if license then its a number
							if(Int32.Parse(strMsg) < 10)
								szValue = strMsg.ToCharArray();
							else
								szValue[0] = (char)(Int32.Parse(strMsg) - 10 + 'A');
							break;
					}
					break;
			}
			/* Creation of a real string without '\0' */
			string szRealString = "";
			for(int i = 0; i < szValue.Length; i++)
			{
				if(szValue[i] != '\0')
					szRealString = szRealString + szValue[i];
			}

			return szRealString;
		}
		#endregion
		#endregion
	}
}
