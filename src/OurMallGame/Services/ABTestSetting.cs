/*
 * Reads one A/B test's settings from the bundle update configuration and assigns the user to a
 * group through the game's A/B test service. The constructor only stores the config key and the
 * test name. InitSetting does the work, so Enabled and UserGroupName stay at their defaults until
 * it has been called.
 */
using UnityEngine;
using System;
using System.Collections;
using EvdaFen.WebService;
namespace OurMallGame.Services
{
	public class ABTestSetting
	{
		public string ABTestGroup;
		public bool Enabled;
		public string UserGroupName;
		string settingConfig;
		object configObj;
		/// <summary>
		/// The group A and B percentages are read from "group_a" and "group_b". groupC is never
		/// read from the config, so it is passed on as 0.
		/// </summary>
		int groupA=0;
		int groupB=0;
		int groupC=0;
		
		public ABTestSetting(string SettingConfig,string ABTestGroup)
		{
			this.ABTestGroup = ABTestGroup;
			UserGroupName = string.Empty;
			Enabled = false;
			configObj = null;
			settingConfig = SettingConfig;
			groupA =0;
			groupB =0;
			groupC =0;
		}
		
		public bool InitSetting()
		{
			try{
				bool f = false;
				// First guess: the test stays enabled if the user already holds a group; the
				// config checks below can override this.
				if(GameController.Instance.ABTestService.GetUserTestGroup(ABTestGroup)!= string.Empty)
				{
					GameController.Instance.ABTestService.SetTestEnable(ABTestGroup,true);
				}
				else
				{
					GameController.Instance.ABTestService.SetTestEnable(ABTestGroup,false);
				}
				if(BundleUpdateServiceConfiguration.Instance.TryGetValue(settingConfig,out configObj))
				{
					if(configObj is Hashtable)
					{
						Hashtable data = configObj as Hashtable;
						if ((data != null) && data.ContainsKey ("enabled") && bool.TryParse (data ["enabled"].ToString(), out Enabled))
						{
							// A group is assigned only when the test is enabled and both
							// percentages parse; otherwise the test is disabled.
							if(Enabled&&int.TryParse(data["group_a"].ToString(),out groupA)&&int.TryParse(data["group_b"].ToString(),out groupB))
							{
								UserGroupName = GameController.Instance.ABTestService.InitUserTestGroup(ABTestGroup,groupA,groupB,groupC);	
								GameController.Instance.ABTestService.SetTestEnable(ABTestGroup,true);
								f=true;
							}else{
								GameController.Instance.ABTestService.SetTestEnable(ABTestGroup,false);
							}
						}
					}
				}else{
					GameController.Instance.LogError("No"+ABTestGroup+" settingConfig");
				}
				string config = string.Format (ABTestGroup+" is running? :{0} \nGroup A %:{1} \nGroup B %:{2} \nYour group:{3} \nYour number:{4} \n",Enabled,groupA,groupB,UserGroupName,GameController.Instance.DeviceIdNum);
				GameController.Instance.LogWarning(config);
				// True only when a group was assigned during this call.
				return f;
			}
			catch(Exception e)
			{
				Debug.LogError(e);
				return false;
			}
		}
	}
}
