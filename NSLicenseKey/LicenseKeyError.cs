/*
 * Supplies integer status codes and localized user-facing message strings for license key
 * validation. Every nonzero code is one private base value plus a fixed offset, while zero means
 * success. Each message property checks the current thread's culture on every read. It returns
 * French text when the two-letter language is "fr" and English otherwise, then appends one of the
 * private suffixes.
 */
using System;

namespace NSLicenseKey
{
	/// <summary>
	/// Check the error codes for the class NSLicenseKey.LicenseKey
	/// </summary>
	public class LicenseKeyError
	{		
		#region public error code

		/// <summary>
		/// Base for all nonzero codes: 1238 + 186 gives 1424, so offsets 1 to 8 yield 1425 through
		/// 1432, and none of these can equal LICENSEKEY_NO_ERROR.
		/// </summary>
		private static int ID
		{
			get {return (Int32)1238 + 186;}
		}
		/// <summary>
		/// Indicates that no error has been detected
		/// </summary>
		public static int LICENSEKEY_NO_ERROR
		{
			// Zero stays outside the ID-based range, so callers can test for success by comparing
			// against this value alone.
			get {return 0;}
		}

		/// <summary>
		/// Indicates that the version is equal to the already installed one
		/// </summary>
		public static int KEY_VERSION_EQUAL
		{
			get {return (ID + 1);}
		}

		/// <summary>
		/// Indicates that the license key has an invalid syntax
		/// </summary>
		public static int KEY_INVALID_SYNTAXE
		{
			get {return (ID + 2);}
		}

		/// <summary>
		/// Indicates if the version is different <see cref="KEY_DIFFERENT_INFERIOR"/>
		/// </summary>
		public static int KEY_DIFFERENT
		{
			get {return (ID + 3);}
		}

		/// <summary>
		/// Indicates if the already installed version is different and superior than <see cref="KEY_DIFFERENT"/>
		/// </summary>
		public static int KEY_DIFFERENT_INFERIOR
		{
			// Offsets do not follow declaration order: this one uses 8, while DATE_INVALID through
			// UNKNOWN_ERR use 4 to 7, so a new code needs an offset none of them already takes.
			get {return (ID + 8);}
		}

		/// <summary>
		/// Indicates that the license key has an invalide creation date
		/// </summary>
		public static int DATE_INVALID
		{
			get {return (ID + 4);}
		}

		/// <summary>
		/// Indicates that the license key has expired
		/// </summary>
		public static int DATE_EXPIRED
		{
			get {return (ID + 5);}
		}

		/// <summary>
		/// Indicates that the license key has a syntactic error
		/// </summary>
		public static int SYNT_ERROR
		{
			get {return (ID + 6);}
		}

		/// <summary>
		/// Indicates that the error is unknown.
		/// </summary>
		public static int UNKNOWN_ERR
		{
			get {return (ID + 7);}
		}

		#endregion

		#region public error messages

		#region ERROR_NOT_VALIDATED
		/// <summary>
		/// Indicates that a user should install the product and has to insert the license key
		/// </summary>
		public static string ERROR_NOT_VALIDATED
		{
			
			get 
			{
								
				// The culture is read on each call, so the language follows the thread doing the
				// read, and any French culture such as fr-CA also gives "fr".
				if(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("fr"))
					return "La clé de licence n'a pas été validé." + ErrorPersist_fr;
				else
					return "The license key has not been validated." + ErrorPersist;
			}
		}
		#endregion

		#region ERROR_KEY_INVALID

		/// <summary>
		/// Indicates that the license key is invalid.
		/// </summary>
		public static string ERROR_KEY_INVALID
		{
			get
			{
				if(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("fr"))
					return "La clé de licence est invalide." + ErrorPersist_fr;
				else
					return "The license key is invalid." + ErrorPersist;				
			}
		}

		#endregion

		#region ERROR_KEY_EXPIRED

		/// <summary>
		/// Indicates that the license key has expired.
		/// </summary>
		public static string ERROR_KEY_EXPIRED
		{
			get 
			{
				// Unlike the other messages, expiry appends the sales suffix rather than the
				// support one, since the remedy here is a new key.
				if(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("fr"))
					return "La clé de licence a expiré." + ErrorObtainLK_fr;
				else
					return "The license key has expired." + ErrorObtainLK;
				
			}
		}

		#endregion

		#region ERROR_UNKNOWN

		/// <summary>
		/// Indicates that an unknown error has occurred.
		/// </summary>
		public static string ERROR_UNKNOWN
		{
			get
			{
				if(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("fr"))
					return "Une erreur est intervenue lors de la validation de la clé de licence." + ErrorPersist_fr;
				else
					return "An error occurred when validating the license key." + ErrorPersist;
			}
		}
		#endregion

		#region ERROR_LICENSE_XML_NOT_EXISTS

		/// <summary>
		/// Indicates that the License.XML file does not exist in the given directory
		/// </summary>
		public static string ERROR_LICENSE_XML_NOT_EXISTS
		{
			get
			{
				// The %f and %p markers are returned as they stand and no suffix is appended, so
				// the caller must replace them with the file name and directory.
				if(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("fr"))
					return "Le fichier '%f' n'existe pas dans le répertoire '%p'.";
				else
					return "The file '%f' does not exists in the directory '%p'.";
			}
		}
		#endregion

		#endregion

		#region messages holder

		/// <summary>
		/// Each suffix begins with two newlines so it shows as a separate paragraph after the main
		/// message.
		/// </summary>
		private static string ErrorPersist = "\n\nIf the problem persist, please contact MelsaRen at support@vendor.example";
		private static string ErrorPersist_fr = "\n\nSi le problème persiste, veuillez contacter MelsaRen à support@vendor.example";

		private static string ErrorObtainLK = "\n\nTo obtain a new license key, please contact MelsaRen at sales@vendor.example";
		private static string ErrorObtainLK_fr = "\n\nPour obtenir une nouvelle clé de licence, veuillez contacter MelsaRen à commercial@vendor.example";

		#endregion
	}
}
