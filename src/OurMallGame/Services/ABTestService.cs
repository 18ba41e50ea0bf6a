/*
 * Assigns each device a test group of A, B or C from a number made of the first two digits in its
 * device identifier. InitUserTestGroup returns the group already saved in Preferences for the test
 * name. Failing that, it takes a group from an override file of name:group pairs, or from
 * percentage ranges, and saves it. GetUserTestGroup only reads saved groups and caches them in
 * memory. A separate in-memory table marks tests as enabled or disabled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using EvdaFen.IO;
using EvdaFen;

namespace OurMallGame.Services
{
	// Simple AB test service
	public class ABTestService
	{
        private Dictionary<string, bool> ActiveABTests = new Dictionary<string, bool>();
		// For perma results for test groups
		private Dictionary<string, string> ABTestsGroup = new Dictionary<string, string>();

		#region device unique id
		// First 2 digits of the device unique id
		private int _DeviceIdNum = 0;
		public int DeviceIdNum {
			get {
				// Zero also means "not yet computed", so an identifier that yields 0 is parsed
				// again on every access.
				if (_DeviceIdNum == 0)
				{
					var deviceIdstring = EvdaFen.SystemInfo.DeviceUniqueIdentifier;
					string finalString = string.Empty;
					int digitsFoundCount = 0;

					// Get only digits
					foreach (char c in deviceIdstring)
					{
						// Stops after two digits: "x4y7z9" gives "47", so the value lies in 0..99.
						if (digitsFoundCount > 1)
							break;

						if (Char.IsDigit(c))
						{
							finalString += c;
							digitsFoundCount++;
						}
					}

					// Convert these 2 digits to int
					if (!Int32.TryParse(finalString,out _DeviceIdNum))
					{
						// An identifier with no digits leaves finalString empty, which fails to
						// parse.
						_DeviceIdNum = 0;
					}
				}

				return _DeviceIdNum;
			}
		}
		#endregion

		#region User test groups
		public string InitUserTestGroup( string testName,int GroupAPercentage,int GroupBPercentage,int GroupCPercentage = 0 )
		{
			// Use the saved group, otherwise assign one
			string groupName = string.Empty;
			if ((groupName = Preferences.Instance.GetString(testName)) == string.Empty) {
				// Ranges are cumulative. With A=50, B=30 and C=20, id 47 gives A, 62 gives B and
				// 85 gives C. Ids at or past the total, or any id when A is 100 or more, get A.
				if (OverrideUserGroup.ContainsKey(testName))
				{
					groupName = OverrideUserGroup[testName];
				} else if (DeviceIdNum < GroupAPercentage || GroupAPercentage>=(100))
					groupName = "A";
				else if (DeviceIdNum < (GroupAPercentage + GroupBPercentage))
					groupName = "B";
				else if (DeviceIdNum < (GroupAPercentage + GroupBPercentage + GroupCPercentage))
					groupName = "C";
				else
					groupName = "A";

				// Saving makes later calls return this group even if the percentages change.
				SaveUserTestGroup(testName,groupName);
			}
			return groupName;
		}
		
		public string GetUserTestGroup( string testName )
		{
			string groupName = string.Empty;
			// Only non-empty groups are cached, so a test with no saved group rereads Preferences
			// on every call.
			if (ABTestsGroup.ContainsKey(testName)) {
				ABTestsGroup.TryGetValue(testName,out groupName);
			} else {
				groupName = Preferences.Instance.GetString(testName);
				if (groupName != string.Empty)
				{
					ABTestsGroup.Add(testName,groupName);
				}
			}
			return groupName;
		}

		public void SetTestEnable( string groupName,bool enable )
		{
			if (ActiveABTests.ContainsKey(groupName)) {
				ActiveABTests[groupName] = enable;
			} else
				ActiveABTests.Add(groupName,enable);
		}
		
		public bool IsABTestEnable( string groupName )
		{
			bool isActive = false;
            // Unknown tests leave isActive false, so they read as disabled.
            ActiveABTests.TryGetValue(groupName, out isActive);
			return isActive;
		}

		#endregion

		void SaveUserTestGroup( string testName,string groupName )
		{
			Preferences.Instance.SetString(testName,groupName);
		}

		private const string overrideUserGroupFileName = "override_user_group.txt";
		
		private bool HasTestConfig()
		{
			string path = StoragePath.Instance.GetSecureDocumentPath(overrideUserGroupFileName);
			return File.Exists(path);
		}
		
		private Dictionary<string, string> _OverrideUserGroup;
		
		private Dictionary<string, string> OverrideUserGroup { get { 
				// The file is read once per instance, so later edits to it are not seen.
				if (_OverrideUserGroup == null) { _OverrideUserGroup = GetOverrideUserGroup (); }
				return _OverrideUserGroup;
			}
		}
		
		private Dictionary<string, string> GetOverrideUserGroup ()
		{
			Dictionary<string, string> result = new Dictionary<string, string> ();
			
			string path = StoragePath.Instance.GetSecureDocumentPath(overrideUserGroupFileName);
			if (File.Exists(path))
			{
				var content = File.ReadAllText(path);
				// Line breaks are removed, so "t1:B,\nt2:C" splits as one comma list into t1→B and
				// t2→C.
				content = content.Replace("\r",string.Empty);
				content = content.Replace("\n",string.Empty);
				
				var resultItems = content.Split(',');
				foreach (string item in resultItems)
				{
					var kvps = item.Split(':');
					// Items without a colon are skipped, and parts after the second are ignored. A
					// repeated test name makes Add throw.
					if (kvps.Length > 1) result.Add(kvps[0],kvps[1]);
				}
			}
			return result;
		}
	}
}
