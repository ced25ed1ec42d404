/*
 * Stores and restores a three-field license record (company, license key and its CRC) as an XML
 * file named by LicenseFilename inside a given directory. It does this through a DataSet holding a
 * single "License" table. SaveLicenseXML builds that table with one row and writes it out.
 * LoadLicenseXML reads the file back and copies the first row's three columns into a new instance.
 * Both static methods assign the shared _LicenseXML field, which the LicenseKey property also
 * exposes, so callers see whatever the latest load, save or assignment left there.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;

namespace NSLicenseKey
{
	/// <summary>
	/// This class is used for reading or writing the license file
	/// </summary>
	public class LicenseXMLFile
	{
		// The name of the file
		public static string LicenseFilename = "License.xml";

		// the current LicenseXMLFile
		private static LicenseXMLFile	_LicenseXML;

		// the current company for which the License Key is generated
		private	string	_curCompany;

		// the current license key
		private	string	_curLK;

		// the current CRC of the license key
		private	string	_curLKCRC;

		#region properties
		/// <summary>
		/// The name of the current company for which the license is valid
		/// </summary>
		public string currentCompany
		{
			get{return _curCompany;}
		}

		/// <summary>
		/// The current license key
		/// </summary>
		public string currentLK
		{
			get{return _curLK;}
		}

		/// <summary>
		/// The CRC of the current license key
		/// </summary>
		public string currentLKCRC
		{
			get{return _curLKCRC;}
		}

		/// <summary>
		/// The License Key instance
		/// </summary>
		public static LicenseXMLFile LicenseKey
		{
			get{return _LicenseXML;}
			set{_LicenseXML = value;}
		}


		#endregion properties

		#region LoadLicenseXML()
		/// <summary>
		/// This method is called to load the XML file containg the License Key and its CRC. It returns the 
		/// a License XML File class
		/// </summary>
		/// <param name="szPath">The license XML file path</param>
		/// <returns>The License XML File class</returns>
		public static LicenseXMLFile LoadLicenseXML(string	szPath)
		{			
			// The path is joined with a backslash, so "C:\App" gives "C:\App\License.xml".
			string				szFullBasePath = szPath + "\\" + LicenseFilename;

			// If the file is absent nothing is read, and the method returns whatever _LicenseXML
			// already holds, which is null until a load, save or assignment has set it.
			if(File.Exists(szFullBasePath))
			{
				string		szCurrentCompany;
				string		szCurrentLK;
				string		szCurrentLKCRC;

				DataSet licensexml = new DataSet();
				XmlReaderSettings settings = new XmlReaderSettings();
				// With DTDs prohibited and no resolver, reading does not fetch external entities
				// or resources named in the file.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using(XmlReader reader = XmlReader.Create(szFullBasePath, settings))
				{
					// ReadXml infers tables and columns from the elements, so the "License" table
					// and its columns exist only if the file contains them.
					licensexml.ReadXml(reader);
				}

				// Each column is read separately; a missing column makes the indexer throw
				// ArgumentException, and the method then returns null without changing
				// _LicenseXML.
				try
				{
					/* Get the Company */
					szCurrentCompany = licensexml.Tables["License"].Rows[0]["Company"].ToString();
				}
				catch(System.ArgumentException)
				{
					return null;
				}

				try
				{
					/* Get the license Key */
					szCurrentLK = licensexml.Tables["License"].Rows[0]["LicenseKey"].ToString();
				}
				catch(System.ArgumentException)
				{
					return null;
				}
			
				try
				{
					/* Get the license Key CRC */
					szCurrentLKCRC = licensexml.Tables["License"].Rows[0]["LicenseKeyCRC"].ToString();
				}
				catch(System.ArgumentException)
				{
					return null;
				}		
		
				// The shared instance is replaced only after all three values have been read, so
				// it never holds a partial record from this file.
				_LicenseXML = new LicenseXMLFile();
				_LicenseXML._curCompany		 = szCurrentCompany;
				_LicenseXML._curLK			 = szCurrentLK;
				_LicenseXML._curLKCRC		 = szCurrentLKCRC;
			}
			return _LicenseXML;
		}
		#endregion

		#region SaveLicenseXML()
		/// <summary>
		/// This method is called to save the license key that have been passed as parameter of this method
		/// </summary>
		/// <param name="TargetDir">the directory where to save the license key</param>
		/// <param name="Company">the company for which the license key is valid</param>
		/// <param name="szLK">the license key</param>
		/// <param name="szLKCRC">the CRC of the license key</param>
		/// <returns>LIC_ERR_NO_ERROR if OK, error code otherwise</returns>
		public static int SaveLicenseXML(string	TargetDir,
										 string	Company,
										 string	szLK,
										 string	szLKCRC)
		{
			int			licenseerror = LicenseKeyError.LICENSEKEY_NO_ERROR;
			string		szFullBasePath = TargetDir + "\\" + LicenseFilename;

			// The DataSet name becomes the root element of the written XML, and the table and
			// column names must match those LoadLicenseXML reads back.
			DataSet licensexml = new DataSet("LicenseXML");
			_LicenseXML = new LicenseXMLFile();

			/* Create table named Items */
			licensexml.Tables.Add("License");
			licensexml.Tables["License"].Columns.Add("Company");
			licensexml.Tables["License"].Columns.Add("LicenseKey");
			licensexml.Tables["License"].Columns.Add("LicenseKeyCRC");

			/* Create a new row for assigning the columns */
			DataRow datarow = licensexml.Tables["License"].NewRow();

			/* Fill with the value passed as parameters */
			datarow["Company"] = Company;
			datarow["LicenseKey"] = szLK;
			datarow["LicenseKeyCRC"] = szLKCRC;

			/* Save the xml File */
			licensexml.Tables["License"].Rows.Add(datarow);
			// WriteXml creates the file or overwrites one already at that path.
			licensexml.WriteXml(szFullBasePath);
		
			// Control if the file exists and there for has been saved succesfully
            if (File.Exists(szFullBasePath))
            {
                // The result depends only on the file existing after the write: present gives
                // LICENSEKEY_NO_ERROR, absent gives UNKNOWN_ERR.
                licenseerror = LicenseKeyError.LICENSEKEY_NO_ERROR;
            }
            else
            {
                licenseerror = LicenseKeyError.UNKNOWN_ERR;
            }

			/* return */
			return licenseerror;
		}
		#endregion
	}
}
