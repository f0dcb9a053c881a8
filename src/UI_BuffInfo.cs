/*
 * Shows one buff's icon and remaining time as a countdown row, and removes itself when the buff
 * expires. The panel creates it with an expiry time string, and RefreshTime replaces that time.
 * Each refresh starts a fresh countdown coroutine. timerVersion lets older coroutines see they are
 * stale and stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Shearing;

	/// <summary>
	/// buff显示的信息
	/// </summary>
	public class UI_BuffInfo : UIBase {
		private PropertyID id;
		private Text text_Time;
		private Transform parent;
		private UI_BuffPanel ui_buffPanel;
		public string time;
		/// <summary>
		/// Increments on every refresh; a coroutine that captured an older value exits at its next
		/// check.
		/// </summary>
		private int timerVersion;

		public UI_BuffInfo(string time,Transform parent,PropertyID id,UI_BuffPanel ui_buffPanel){
			this.time = time;
			this.parent = parent;
			this.id = id;
			this.ui_buffPanel = ui_buffPanel;
			Initial();
		}
		protected override void OnInitial()
		{
			if (_root == null){
				_root = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_BuffInfo"), parent).transform;
			}
			// The row's object is named after the numeric buff id.
			_root.name = ((int)id).ToString();
			text_Time = _root.Find("BuffTime").GetComponent<Text>();
			_root.Find("Image").GetComponent<Image>().overrideSprite = Property.GetConstProperty(id).GetImage();
			TaskHelper.StartCoroutine(Timer());
		}
		public void RefreshTime(string time)
		{
			this.time = time;
			timerVersion++;
			TaskHelper.StartCoroutine(Timer());
		}

		IEnumerator Timer()
		{
			int version = timerVersion;
			// Remaining time is in hours, from the expiry time minus the synced server time.
			float leftTime = (float)(DateTime.Parse(time) - TimerSystem.Instance().GetSyncTime()).TotalHours;
			while (leftTime > 0)
			{
				// Under one hour it shows whole minutes, so 0.5 h shows as 30 minutes; otherwise
				// it shows truncated hours, so 2.7 h shows as 2 hours.
				if (leftTime < 1)
				{
					text_Time.text = (int)(leftTime * 60) + "分钟";
				}
				else
				{
					text_Time.text = (int)leftTime + "小时";
				}
                 yield return new WaitForSeconds(60);
				if (version != timerVersion)
				{
					yield break;
				}
				// Each 60 s wait takes one minute (1/60 h) off the local estimate instead of
				// re-reading the clock.
				leftTime -= 1 / 60f;
			}
            
            yield return null;
			// The version check after a one-frame wait stops a stale coroutine from hiding a row
			// that was just refreshed.
			if (version != timerVersion)
			{
				yield break;
			}
			_root.gameObject.SetActive(false);
			ui_buffPanel.buffProperty.Remove(id);
            // An expired Shield also hides the shield sprite on the player's pasture object, if
            // that object exists.
            if (id == PropertyID.Shield && GameObject.Find("MapTerrain/PastureParent/").transform.Find(GameInfo.Instance().nickName) != null)
            {
                GameObject.Find("MapTerrain/PastureParent/").transform.Find(GameInfo.Instance().nickName + "/Sprites/Shield").gameObject.SetActive(false);
            }
		}
	}
