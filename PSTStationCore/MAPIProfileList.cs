using System;

// Registry management
using Microsoft.Win32;

// IList for ArrayList definition
using System.Collections;

// Traces
using WeltaLio;

namespace PSTStationCore
{
	/// <summary>
	/// Summary description for MAPIProfileList.
	/// </summary>
	public class MAPIProfileList: IDisposable
	{
		// Window registry key for MAPI profiles
		private const string PROFILE_MAPI_REG_KEY = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles";

		// ArrayList
		// Contains all the MAPIProfile objects
		private ArrayList _list = null;

		// Profiles nb
		private int _profNb;


		// Stat for Dispose
		private static int _nbProfileListObject = 0;
		/// <summary>
		/// Live-instance counter, raised by the constructor and lowered by Dispose; it is settable
		/// from outside.
		/// </summary>
		public static int Count
		{
			get
			{
				return _nbProfileListObject;
			}
			set
			{
				_nbProfileListObject = value;
			}
		}

		FensaVik AOMTrace = null;

		#region Constructor
		public MAPIProfileList(FensaVik traces)
		{
			AOMTrace = traces;
			AOMTrace.TRACE_ENTER("MAPIProfileList");
			_nbProfileListObject++;
			GetProfileList();
			AOMTrace.TRACE_EXIT("MAPIProfileList");
		}
		#endregion

		#region Destructor
		/// <summary>
		/// The finalizer calls Dispose too; an explicitly disposed object is not finalized, so
		/// each object is counted down once.
		/// </summary>
		~MAPIProfileList()
		{
			Dispose();
		}
		public void Dispose()
		{
			_nbProfileListObject--;
			// Dispose releases the list of profiles.
			_list = null;
			_profNb = 0;
			GC.SuppressFinalize(this);
		}
		#endregion

		#region public methods

		/// <summary>
		/// Rebuilds the list from the current user's MAPI profile subkeys and returns how many were
		/// added; 0 when the key is absent or an exception occurs.
		/// </summary>
		public int GetProfileList()
		{
			AOMTrace.TRACE_ENTER();
			
			int iResult = 0;
			try
			{
				_list = new ArrayList();

				AOMTrace.TRACE("Opening " + PROFILE_MAPI_REG_KEY + " key");
				RegistryKey rkMainKey = Registry.CurrentUser.OpenSubKey(PROFILE_MAPI_REG_KEY);
				if (rkMainKey != null)
				{
					AOMTrace.TRACE("key found");

					string[] profSubKeys = rkMainKey.GetSubKeyNames();
					// Set before the loop, so an exception mid-loop leaves _profNb larger than the
					// list and GetAt can then throw.
					_profNb = profSubKeys.GetLength(0);
					AOMTrace.TRACE("Nb profiles found : " + profSubKeys.GetLength(0));

					for (int i=0; i < profSubKeys.GetLength(0); i++)
					{
						AOMTrace.TRACE("Profile : " + profSubKeys[i] );
						MAPIProfile p = new MAPIProfile(AOMTrace, profSubKeys[i]);
						_list.Add(p);
						iResult++;
					}
					rkMainKey.Close();
				}
				else
				{
					AOMTrace.TRACE_ERROR("key not found");
				}

			}
			catch(Exception exc)
			{
				AOMTrace.TRACE_EXIT_ERROR(exc.Message);
				return 0;
			}
			AOMTrace.TRACE_EXIT();
			return iResult;

		}

		public int NumberProfiles
		{
			get
			{
				return _profNb;
			}
		}

		public MAPIProfile GetAt(int index)
		{
			// Negative indexes are not checked and throw from the ArrayList.
			if (index >= _profNb)
			{
				return null;
			}

			return (MAPIProfile) _list[index];
		}

		/*
		 * Method name: GetNameAt
		 * 
		 * Parameter: 1) index of the profile
		 * 
		 * Return value: the profile name as read from the registry
		 * 
		 */
		public string GetNameAt(int index)
		{
			if (index >= _profNb)
			{	
				return null;
			}
			
			return ((MAPIProfile) _list[index]).ToString();
		}

		/// <summary>
		/// Returns the first profile whose normalised name matches, or null.
		/// </summary>
		public MAPIProfile GetProfileFromRealName(string profileName)
		{
			foreach(MAPIProfile p in _list)
			{
				if (p.Equals(profileName)) // let p handle it as p is quite complex 
				{
					return p;
				}
			}
			return null;
		}
		#endregion
	}
}
