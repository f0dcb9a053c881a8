/*
 * One day's reward cell in the check-in panel. CreatePrefab must run before Init, which looks up
 * child nodes under the instantiated root, fills in the icon, day and count labels and hooks up
 * the claim button. A claim sends a check-out request; on a 200 reply the cell shows as claimed,
 * the parent panel's count goes up and the reward is added to the player's wool or inventory in
 * GameInfo. RefreshInfo switches the mask and button between the claimed, claimable and locked
 * looks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using SimpleJson;
using System;
using DG.Tweening;
using Shearing;

public class UI_Dailyprop : UIBase
{
    Image img_dailyprop;
    Button btn_daily;
    GameObject mask;
    GameObject hasGet;

    /// <summary>
    /// Name of a PropertyID member, also used as the sprite file name under Textures/PropertyImage.
    /// </summary>
    private string propId;
    private Int32 num;

    public UI_Dailyprop() { }

    public void Init(string propId,string day,string number)
    {
        img_dailyprop = _root.transform.Find("DailypropImage").GetComponent<Image>();
        img_dailyprop.overrideSprite = Resources.Load<Sprite>("Textures/PropertyImage/" + propId);

        btn_daily = _root.transform.Find("daily").GetComponent<Button>();
        btn_daily.transform.Find("Numer").GetComponent<Text>().text = number + "个";

        _root.Find("Num").GetComponent<Text>().text = number + "个";

        mask = _root.transform.Find("Mask").gameObject;
        hasGet = _root.transform.Find("Mask/Text").gameObject;

        _root.transform.Find("skyNumer").GetComponent<Text>().text = "第" + day +"天";

        

        btn_daily.onClick.AddListener(Draw);


        this.propId = propId;
        // Throws if the count field is not an integer.
        this.num = Convert.ToInt32(number);


    }

    public void CreatePrefab(Transform parent)
    {
        // The prefab is instantiated only once, so a second call keeps the existing cell.
        if (_root == null)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Daily/UI_Dailyprop");
            _root = UnityEngine.Object.Instantiate<GameObject>(prefab, parent).transform;
        }
    }

    private void Draw()
    {
        AudioManager.PlayBtnClick();

        MessageManager.Instance().SendMessage(MessageType.CHECKOUT, delegate(int code, List<JsonObject> result)
        {
            if (code == 200)
            {


                SignedInState();

                // The claimed label pops in from double size to normal size over 0.2 s.
                hasGet.transform.localScale = Vector3.one * 2;

                hasGet.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.InQuint);


                ((UI_DailyPanel)GetParent()).UpdateInfo();

                // propId must name a PropertyID member, otherwise Enum.Parse throws after the cell
                // already shows as claimed.
                PropertyID proId = (PropertyID)Enum.Parse(typeof(PropertyID), propId);


                // Wool goes through the GameInfo.Wool setter, which tells the HUD.
                if (proId == PropertyID.Wool)
                {
                    GameInfo.Instance().Wool += num;
                }
                else if (GameInfo.Instance().myProperty.ContainsKey(proId))
                {
                    GameInfo.Instance().myProperty[proId].num += num;
                }
                else
                {
                    GameInfo.Instance().myProperty.Add(proId, new Property(proId, num));
                }

                // Inventory counts but wool and gold wool are capped at 999 after adding the reward.
                if (proId != PropertyID.Wool && proId != PropertyID.GoldWool && GameInfo.Instance().myProperty[proId].num > Property.maxNum)
                {
                    GameInfo.Instance().myProperty[proId].num = Property.maxNum;
                }
            }
        });
    }



    /// <summary>
    /// Any other state value leaves the cell as it is.
    /// </summary>
    public void RefreshInfo(int state)
    {
        //已签到状态
        if (state == 0)
        {
            SignedInState();
        }//可签到状态
        else if (state == 1)
        {
            ToSignInState();
        }
        //不可签到状态
        else if (state == 2)
        {
            NotSignInState();
        }
    }

    /// <summary>
    /// 已签到状态
    /// </summary>
    private void SignedInState()
    {
        mask.SetActive(true);
        btn_daily.gameObject.SetActive(false);
    }

    public void NotSignInState()
    {
        mask.SetActive(false);
        btn_daily.gameObject.SetActive(false);
    }


    /// <summary>
    /// 可以签到状态
    /// </summary>
    private void ToSignInState()
    {
        mask.SetActive(false);
        btn_daily.gameObject.SetActive(true);
    }
}
