/*
 * Wraps one MAPI profile name, fills its PST list on first request, and matches other names
 * against it after bringing both to an escaped form.
 */
using System;

// Registry management
using Microsoft.Win32;

// IList for ArrayList definition
using System.Collections;

// Traces
using WeltaLio;

namespace PSTStationCore
{
	public class MAPIProfile
	{
		private string _name;
		private string _brackEscapedName;
		private PSTList _pstList;

		FensaVik AOMTrace = null;

		#region Constructor
		public MAPIProfile(FensaVik traces, string profileName)
		{
			AOMTrace = traces;
			_name = profileName;
			_brackEscapedName = EscapeBrackChar(_name);
			_pstList = new PSTList(AOMTrace);
		}
		#endregion

		#region public methods

		public PSTList GetPSTList()
		{
			// The list is filled only while it holds no PST, so a profile without PSTs is read
			// again on every call.
			if ((_pstList != null) && (_pstList.NumberPST == 0))
			{
				_pstList.CreateListPSTFromProfile(_name);
			}
			return _pstList;
		}

		private static string EscapeAccentuatedChar(string profileName)
		{
			string escaped = "";
			for (int i=0; i < profileName.Length; i++)
			{
				char current = profileName[i]; // 5C -> \

				// Keeps characters 0x00–0x5A and 0x5D–0x7F and turns anything else, such as a
				// bracket, a backslash or an accented letter, into '_'.
				if ((( current >= 0x00) && ( current <= 0x5A)) || ((current >= 0x5D) && (current <= 0x7F)))
				{
					escaped += current;
				}
				else
				{
					escaped += "_";
				}	
			}

			return escaped;
		}

		private static string EscapeBrackChar(string profileName)
		{
			string escaped = "";
			for (int i=0; i < profileName.Length; i++)
			{
				char current = profileName[i]; // 5C -> \
				// On '[' it appends '_' and skips that character and the next two, e.g. a[xy]b
				// becomes a_]b.
				if (current == 0x5B)
				{
					escaped += "_";
					i+=2;
				}
				else
				{
					escaped += current;
				}	
			}

			return escaped;
		}

		public bool Equals(string profileName)
		{
			string profE = EscapeAccentuatedChar(profileName); // escape e accent

			return profE.Equals(_brackEscapedName);
		}

		public bool HasOversizedPST(long sizeMB)
		{
			if ((_pstList == null) || (_pstList.NumberPST == 0))
			{
				return false;
			}
			// Special case : default 2 GB for PST files
			if (sizeMB == 0)
			{
				// 0 selects the 2 GB default in bytes; any other value is converted from megabytes
				// to bytes, e.g. 5 becomes 5242880.
				sizeMB = 0x80000000;
			}
			else
			{
				sizeMB = sizeMB * 1024 * 1024;
			}
			return _pstList.HasOversizedPST(sizeMB);
		}

		public override string ToString()
		{
			return _name;
		}
		#endregion

		#region private methods

		#endregion

		public PSTList PSTList
		{
			get
			{
				return _pstList;
			}
		}
	}
}
