/*
 * Runs a step-by-step beginner tutorial over the map scene. It keeps one guide button and a
 * highlight mask over the current target. Each step's click handler removes all listeners from the
 * guide button and binds the next step, so the button walks a fixed chain. MoveMask starts the
 * chain by pointing at another player's pasture. After a prop is used, one branch switches view
 * and runs MoveMask again. The other branch aims an attack, then returns to the player's own
 * pasture, where the popup leads to the building upgrade and the tutorial ends. pastureContrl
 * carries the chosen pasture between steps.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace Shearing{
	/// <summary>
	/// 新手引导面板.
	/// </summary>
	public class UI_BeginnerGuide : UIBase{
		/// <summary>
		/// Highlight frame placed over the current target; its child text and button show the hint
		/// and advance the tutorial.
		/// </summary>
		private GameObject mask;
		private Button btn_guide;
		private Button btn_pass;
		private Text text_tip;
		/// <summary>
		/// Pasture the current step acts on; set by MoveMask or PointAtMyPastureLater and read by
		/// ShowPopUp and UpPasture.
		/// </summary>
		private PastureController pastureContrl;
        private MapSceneManager mapSceneManager;
		protected override void OnInitial(){
			if (_root == null){
				// Loads the prefab under the shared canvas only when no root was supplied.
				_root = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_BeginnerGuide"), UITool.CanvasGo.transform).transform;
			}
			mask = _root.Find("Mask").gameObject;
			text_tip = _root.Find("Mask/Text").GetComponent<Text>();
			btn_guide = _root.Find("Mask/Button").GetComponent<Button>();
			btn_pass = _root.Find("Btn_pass").GetComponent<Button>();
			// Starts hidden; MoveMask is what makes the panel visible.
			_root.gameObject.SetActive(false);

			btn_guide.onClick.AddListener(ShowPopUp);
			// The skip button calls Hide, so skipping plays the click sound and closes the guide.
			btn_pass.onClick.AddListener(Hide);
		}

		public UI_BeginnerGuide(MapSceneManager mapSceneManager)
		{
		    this.mapSceneManager = mapSceneManager;
		}
		

		/// <summary>
		/// Skipping the tutorial clears isBeginner, as UpPasture does when the tutorial finishes
		/// normally.
		/// </summary>
		public override void Hide()
		{
			AudioManager.PlayBtnClick();
			_root.gameObject.SetActive(false);
            GameInfo.Instance().isBeginner = false;
		}
		/// <summary>
		/// 移动遮罩
		/// </summary>
		public void MoveMask()
		{
			Vector3 pos;
            // In MY_POSITION the search centre is the world origin; otherwise it is the player's
            // pasture GPS converted to world space.
            if (GameInfo.Instance().curPageState == PageState.MY_POSITION)
            {
                 pos = Vector3.zero;
            }
            else
            {
                 pos = this.mapSceneManager.LonlatToWorldPos(GameInfo.Instance().myPasture.Gps.toVector2dyx());
            }
            
            
            float sampleRadius = 100;
            // Only colliders on the "Pasture" layer count, within 100 world units of the centre.
            // If none are found, the panel stays hidden.
            Collider[] cols = Physics.OverlapSphere(pos, sampleRadius, 1 << LayerMask.NameToLayer("Pasture"));
            if(cols.Length == 0)
            {
                return;
            }
            _root.gameObject.SetActive(true);
            _root.SetAsLastSibling();
            // First pass prefers other players' pastures with negative z. Pastures whose pasture
            // and wall are both CompletelyDamaged are skipped. The first match places the mask and
            // returns.
            foreach (var col in cols)
            {
                // A pasture's root object is two levels above its collider; its pasture's id
                // excludes the player's own pasture.
                if(col.transform.parent.parent.GetComponent<PastureController>().pasture.Id != GameInfo.Instance().myPasture.Id)
                {
                    if(col.transform.parent.parent.position.z < 0)
                    {
                        text_tip.text ="点击他人牧场";
                        pastureContrl = col.transform.parent.parent.GetComponent<PastureController>();
                        if(pastureContrl.pasture.Damage == DamageState.CompletelyDamaged && pastureContrl.pasture.CityWall.Damage == WallState.CompletelyDamaged)
                        {
                            continue;
                        }
                        var screenPos = Camera.main.WorldToScreenPoint(col.transform.parent.parent.position);
                        Vector3 worldPoint;
                        // Converts the pasture's screen position into a world point on the guide's
                        // rect, seen through the UI camera, so the mask sits over the pasture on
                        // the canvas.
                        RectTransformUtility.ScreenPointToWorldPointInRectangle(_root.transform as RectTransform, screenPos, GameObject.Find("UIcamera").GetComponent<Camera>(), out worldPoint);
                        mask.transform.position = worldPoint;
                        return;
                    }
                }
            }
            // Fallback pass drops the z condition. If every candidate is skipped, the panel stays
            // shown with the mask where it was.
            foreach (var col in cols)
            {
                if(col.transform.parent.parent.GetComponent<PastureController>().pasture.Id != GameInfo.Instance().myPasture.Id)
                {
                    text_tip.text ="点击他人牧场";
                    pastureContrl = col.transform.parent.parent.GetComponent<PastureController>();
                    if(pastureContrl.pasture.Damage == DamageState.CompletelyDamaged && pastureContrl.pasture.CityWall.Damage == WallState.CompletelyDamaged)
                    {
                        continue;
                    }
                    var screenPos = Camera.main.WorldToScreenPoint(col.transform.parent.parent.position);
                    Vector3 worldPoint;
                    RectTransformUtility.ScreenPointToWorldPointInRectangle(_root.transform as RectTransform, screenPos, GameObject.Find("UIcamera").GetComponent<Camera>(), out worldPoint);
                    mask.transform.position = worldPoint;
                    return;
                }
            }
		}
		//显示气泡
		void ShowPopUp(){
			GetParent().FindChild<UI_PastureUICtrl>().ShowPopup(pastureContrl);
			// Shifts the mask 130 units left of its current anchored position.
			mask.GetComponent<RectTransform>().anchoredPosition = new Vector2(mask.GetComponent<RectTransform>().anchoredPosition.x - 130, 
			mask.GetComponent<RectTransform>().anchoredPosition.y);
			btn_guide.onClick.RemoveAllListeners();
			// The target is compared by nickname. Another player's pasture leads to the prop
			// branch, and the player's own pasture leads to the building branch.
			if(pastureContrl.pasture.NickName != GameInfo.Instance().nickName)
			{
                if (GameInfo.Instance().curPageState == PageState.MY_POSITION)
                {
                    text_tip.text = "点击捣乱按钮";
                }
                else
                {
                    text_tip.text = "点击攻击按钮";
                }
				
				btn_guide.onClick.AddListener(ShowItemPanel);
			}
			else
			{
				text_tip.text = "点击建筑按钮";
				btn_guide.onClick.AddListener(ShowBuildingPanel);
			}
			// Brings the guide back in front of the popup just opened.
			_root.SetAsLastSibling();
		}
		//显示升级页面
		void ShowBuildingPanel(){
			GetParent().FindChild<UI_PastureUICtrl>().OnUpBuildingBtnClick();
			btn_guide.onClick.RemoveAllListeners();
			btn_guide.onClick.AddListener(UpPasture);
			// Waits 0.5 s, then slides the mask to the upgrade button over 0.1 s; the hint text
			// changes only when the slide ends.
			mask.GetComponent<RectTransform>().DOAnchorPos(new Vector2(575, -210), 0.1f).SetDelay(0.5f).OnComplete(()=>{
				text_tip.text = "升级牧场";
			});
		}
		//点击升级
		void UpPasture(){
			// Last step: hides the guide, opens the upgrade panel for pastureContrl, announces the
			// end of the tutorial and clears isBeginner.
			_root.gameObject.SetActive(false);
			GetParent().FindChild<UI_PastureUICtrl>().FindChild<UI_UpgradePasture>().ShowUpgradePasture(pastureContrl);
			CommonPageManager.ShowTipMessage("新手教程结束，请开始你的牧场之旅~");
            GameInfo.Instance().isBeginner = false;
		}
		//显示道具面板
		void ShowItemPanel(){
			_root.SetAsLastSibling();
			//PVE不用偷窃道具
            if (GameInfo.Instance().curPageState == PageState.MY_POSITION)
            {
                text_tip.text = "使用道具捣乱别人的牧场";
                GetParent().FindChild<UI_PastureUICtrl>().OnStealBtnClick();
            }
            else
            {
                 text_tip.text = "使用道具攻击别人的牧场";
                 GetParent().FindChild<UI_PastureUICtrl>().OnDestroyBtnClick();
            }
			mask.GetComponent<RectTransform>().anchoredPosition = new Vector2(-190, -230);
			// Preselects the first item so that UseItem, which also uses allItem[0], acts on it.
			GetParent().FindChild<UI_PastureUICtrl>().FindChild<UI_ItemPanel>().allItem[0].OnValueChanged(true);
			btn_guide.onClick.RemoveAllListeners();
			btn_guide.onClick.AddListener(UseItem);
		}
		//使用道具
		void UseItem(){
			GetParent().FindChild<UI_PastureUICtrl>().FindChild<UI_ItemPanel>().allItem[0].UseButton();
            // After the item is used, MY_POSITION waits and then points at the change-view button;
            // otherwise the guide moves to aiming.
            if (GameInfo.Instance().curPageState == PageState.MY_POSITION)
            {
                TaskHelper.StartCoroutine(PointAtChangeViewLater());
            }
            else
            {
                mask.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
                text_tip.text = "进行瞄准";
                _root.SetAsLastSibling();
                btn_guide.onClick.RemoveAllListeners();
                btn_guide.onClick.AddListener(Attack);
            }
		}

		IEnumerator PointAtChangeViewLater(){
            // While the mask is hidden and the button unbound, clicks during the 5 s wait do
            // nothing.
            mask.SetActive(false);
			btn_guide.onClick.RemoveAllListeners();
			yield return new WaitForSeconds(5);
			mask.SetActive(true);
			mask.GetComponent<RectTransform>().anchoredPosition = new Vector2(-520, -250);
			text_tip.text = "切换到牧场视角";
			_root.SetAsLastSibling();
			btn_guide.onClick.AddListener(ChangeView);
		}
		//攻击
		void Attack(){
			// Fires the aim, then after 4 s brings the guide back to the player's own pasture.
			GetParent().FindChild<UI_PastureUICtrl>().FindChild<UI_ItemPanel>().FindChild<UI_AttackGame>().OnBtnAimClick();
			TaskHelper.StartCoroutine(PointAtMyPastureLater());
		}

		IEnumerator PointAtMyPastureLater()
        {
            mask.SetActive(false);
			btn_guide.onClick.RemoveAllListeners();
			yield return new WaitForSeconds(4);
			_root.gameObject.SetActive(true);
			_root.SetAsLastSibling();
			// Refetches the player's own pasture by nickname so that the next ShowPopUp takes the
			// building branch.
			pastureContrl = mapSceneManager.GetPastureController(GameInfo.Instance().nickName);
			text_tip.text = "点击我的牧场";
			// The mask first goes to the device GPS location, then is re-centred once the map
			// animation to the pasture finishes.
			mask.transform.position = mapSceneManager.LonlatToWorldPos(GPSSystem.Instance().Location.toVector2dyx());
			mapSceneManager.MoveMapWithAnimation(GameInfo.Instance().myPasture.Gps, 0, () =>
			{
				mask.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			    mask.SetActive(true);
			    ShowPopUp();
			});

		}
		//切换视角
		void ChangeView(){
			// MoveMask runs only after the view change completes, so the pasture search uses the
			// new view.
			GetParent().FindChild<UI_ChangeViewCtrl>().OnChangeViewButtonClick(() => 
			{
			    MoveMask();
            });
			// Puts the guide behind its siblings until MoveMask raises it again.
			_root.SetAsFirstSibling();
			btn_guide.onClick.RemoveAllListeners();
			btn_guide.onClick.AddListener(ShowPopUp);
		}
	}
}
