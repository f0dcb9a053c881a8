/*
 * Lists the player's active buffs in a scrolling panel, keyed by buff id, with one UI_BuffInfo row
 * per buff. On initialisation it fetches user buffs and then pasture buffs from the server. It
 * also confirms the pasture's shield flag from the Shield expiry. RefreshData updates or adds a
 * single row later.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;
using Shearing;

public class UI_BuffPanel : UIBase {
	private Transform content;
	/// <summary>
	/// Rows remove their own entry when their countdown expires, so a later RefreshData for that id
	/// adds a new row.
	/// </summary>
	public Dictionary<PropertyID,UI_BuffInfo> buffProperty = new Dictionary<PropertyID, UI_BuffInfo>();
	protected override void OnInitial()
	{
	    if (_root == null)
	    {
	        _root = GetParent().Root.Find("BuffInfoPanel");
	    }
        
		content = _root.Find("Scroll View/Viewport/Content");
		GetMsg();
	}

	void GetMsg()
	{
		// The pasture-buff request is sent only after the user-buff request returns code 200.
		MessageManager.Instance().SendMessage(MessageType.GET_USER_BUFF,(code, list) =>
		{
			if (code == 200)
			{
				if (list.Count > 0)
				{
					for (int i = 0; i < list.Count; i++)
					{

						PropertyID buffId = 
							(PropertyID) Enum.Parse(typeof(PropertyID),list[i]["buffId"].ToString());
						string time = list[i]["expireTime"].ToString();
						buffProperty.Add(buffId,new UI_BuffInfo(time,content,buffId,this));
					}
				}
                 MessageManager.Instance().SendMessage(MessageType.GET_PASTURE_BUFF,(pastureCode, pastureList) =>
                {
                    if (pastureCode == 200)
                    {
                        if (pastureList.Count > 0)
                        {
                            for (int i = 0; i < pastureList.Count; i++)
                            {
                                
                                PropertyID buffId = 
                                    (PropertyID) Enum.Parse(typeof(PropertyID),pastureList[i]["buffId"].ToString());
                                string time = pastureList[i]["expireTime"].ToString();
                                buffProperty.Add(buffId,new UI_BuffInfo(time,content,buffId,this));
                            }
                        }
                        //玩家数据中所存isShield数据不准确，需要verify
                        if (buffProperty.ContainsKey(PropertyID.Shield))
                        {
                            // Only a Shield expiry still in the future sets IsShield to true;
                            // nothing here sets it to false.
                            float lastTime = (float) (DateTime.Parse(buffProperty[PropertyID.Shield].time) - TimerSystem.Instance().GetSyncTime()).TotalHours;
                            if (lastTime > 0)
                            {
                                GameInfo.Instance().myPasture.IsShield = true;
                            }
                        }

                    }
                });
			}
			});
	}

	public void RefreshData(PropertyID id,string time)
	{
		// The key is checked first, so a repeated id refreshes the existing row instead of adding
		// a second entry.
		if(buffProperty.ContainsKey(id)){
			buffProperty[id].RefreshTime(time);
		}else{
			buffProperty.Add(id,new UI_BuffInfo(time,content,id,this));
		}
	}

	
}
