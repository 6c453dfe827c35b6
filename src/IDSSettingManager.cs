/*
 * Lazily created holder for a string key/value settings table with typed getters. The table is the
 * public idsSetting field and must be assigned before the getters return real values.
 */
using UnityEngine;
using System.Collections.Generic;


public class IDSSettingManager
{

	private static IDSSettingManager _instance;

	private IDSSettingManager()
	{
	}
	
	public static IDSSettingManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new IDSSettingManager();
			}
			return _instance;
		}
	}

	public Dictionary<string, string> idsSetting;

	/// <summary>
	/// Returns 0 when the table is null or lacks the key; int.Parse throws if the stored text is
	/// not an integer.
	/// </summary>
	public int GetIDSSetting_Int (string key)
	{
		int value = 0;
		if (idsSetting!=null && idsSetting.ContainsKey(key))
		{
			value =  int.Parse(idsSetting[key]);
		}
		return value;
	}

	public string GetIDSSetting_String(string key)
	{
		if (idsSetting!=null && idsSetting.ContainsKey(key))
		{
			return idsSetting[key];
		}
		return string.Empty;	
	}

	//pk等待时间下限		0	pktimeout	10
	public int PKTimeOutMin 
	{
		get
		{
			return GetIDSSetting_Int("pktimeout");
		}
	}

	//pk等待时间上限		0	pktimeoutmax	24
	public int PKTimeOutMax 
	{
		get
		{
			return GetIDSSetting_Int("pktimeoutmax");
		}
	}
	int _PKTimeOutNew = -1;
	public int PKTimeOutNew 
	{
		get
		{
			// Caches on first read, so a stored 10 gives 12. A read before idsSetting is set
			// caches 2, and later table changes do not update it.
			if(_PKTimeOutNew < 0)
			{
				_PKTimeOutNew = GetIDSSetting_Int("pktimeoutmaxnew")+2;
			}
			return _PKTimeOutNew;
		}
	}
	/// pk AI下限	pkai	50
	public int AILevelMin 
	{
		get
		{
			return GetIDSSetting_Int("pkai");
		}
	}
	/// pk AI上限	pkaimax	70	
	public int AILevelMax 
	{
		get
		{
			return GetIDSSetting_Int("pkaimax");
		}
	}		
	/// endgame	30	NOTE：战斗失败给额外奖励次数，默认30代表30%，可配置
	public int FailBonusMaxCount 
	{
		get
		{
			return GetIDSSetting_Int("endgame");
		}
	}
}
