/*
 * Drives one pasture's view on the map: UpdateInfo reads the bound Pasture and sets the sprites,
 * shield, mark and damage animation from it. Create instantiates the prefab and binds the data,
 * but leaves the visuals to a later UpdateInfo call. For the owner's pasture, CheckShearWool shows
 * the wool tip at once or schedules it on a 20-minute timer from the stored last shear time.
 * GetWoolBtnClick sends the shear request, updates the shared GameInfo totals from the reply and
 * restarts the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Shearing;
using DG.Tweening;
using SimpleJson;
using System.Collections.Generic;
using System;

public class PastureController : MonoBehaviour
{
    public Pasture pasture;

    [SerializeField]
    private SpriteRenderer pastureSprite;

    [SerializeField]
    private SpriteRenderer gunSprite;

    [SerializeField]
    private SpriteRenderer cityWallSprite_up;
    [SerializeField]
    private SpriteRenderer cityWallSprite_down;
    [SerializeField]
    private GameObject shearTip;

    [SerializeField]
    private GameObject mark;

    [SerializeField]
    private GameObject shield;
	
    [SerializeField]
    private Animator anim;

    [SerializeField]
    private GameObject anim_my;

    /// <summary>
    /// Expects pasture to be set already, as Create and CreatePasture do; every visual is rebuilt
    /// from it, so it can run again after the data changes.
    /// </summary>
    public void UpdateInfo()
    {
        gameObject.name = pasture.NickName;
        // 1 when the pasture belongs to the logged-in player by nickname; it becomes the last part
        // of the pasture sprite name.
        int ownFlag = 0;
        if (pasture.NickName == GameInfo.Instance().nickName)
        {
            ownFlag = 1;
            anim_my.SetActive(true);
        }

        // Sprite names join level and the numeric damage state. Example: level 3, damage 1, owned
        // gives 1_3_1_1; gun level 2 gives 2_2; the two wall halves differ only in their _1_ or
        // _2_ part.
        string pasturePath = "1_" + pasture.Lv + "_" + (int)pasture.Damage + "_" + ownFlag;
		
        string gunPath = "2_" + pasture.BigGun.Lv;
        string cityWallPath_up = "";
        string cityWallPath_down = "";
        cityWallPath_up = "3_" + pasture.CityWall.Lv + "_1_" + (int)pasture.CityWall.Damage;
        cityWallPath_down = "3_" + pasture.CityWall.Lv + "_2_" + (int)pasture.CityWall.Damage;
		
        pastureSprite.sprite = Resources.Load<Sprite>("Textures/PastureImg/Pasture/" + pasturePath);
        gunSprite.sprite = Resources.Load<Sprite>("Textures/PastureImg/Pasture/" + gunPath);
        cityWallSprite_up.sprite = Resources.Load<Sprite>("Textures/PastureImg/Pasture/" + cityWallPath_up);
        cityWallSprite_down.sprite = Resources.Load<Sprite>("Textures/PastureImg/Pasture/" + cityWallPath_down);

        if (pasture.IsShield)
        {
            ShowShield();
        }
        else
        {
            HideShield();
        }

        // The mark starts hidden so that OpenMark pops it in from scale zero.
        mark.SetActive(false);
        if (GameInfo.Instance().NearbyPastureMark.Contains(pasture.Id))
        {
            OpenMark();
        }
        else
        {
            CloseMark();
        }

        //更换牧场动画         
        if (pasture.Damage == DamageState.intact)
        {
            // Layer 0 at normalized time 0 restarts the chosen state from its beginning on every
            // refresh.
            anim.Play("Pasture_0", 0, 0);
        }
        else if (pasture.Damage == DamageState.partsDamaged)
        {
            anim.Play("Pasture_1", 0, 0);
        }
        else if  (pasture.Damage == DamageState.CompletelyDamaged)
        {
            anim.Play("Pasture_2", 0, 0);
        }
    }
    #region 静态创建属性的方法
    /// <summary>
    /// Only binds the data, places the object and hides the mark; the caller must still run
    /// UpdateInfo to load the sprites and states.
    /// </summary>
    public static PastureController Create(Vector3 pos, Pasture pasture, Transform parent)
    {
        GameObject pastureObject = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Pasture"), parent);
        pastureObject.name = pasture.NickName;
        pastureObject.transform.localPosition = pos;
        pastureObject.GetComponent<PastureController>().pasture = pasture;
        pastureObject.GetComponent<PastureController>().mark.SetActive(false);
        return pastureObject.GetComponent<PastureController>();
    }
    #endregion
    #region 羊毛显示控制
    public void CheckShearWool()
    {
        // Example: a last shear 5 minutes ago gives 300 s, so the coroutine waits the remaining
        // 900 s before showing the tip; at 1200 s or more the tip shows at once.
        float elapsed = TimeSpanSeconds(GameInfo.Instance().lastShearTime, DateTime.Now);
        if (elapsed >= 20 * 60)
        {
            shearTip.SetActive(true);
        }
        else
        {
            StartCoroutine(StartShearTime(elapsed));
        }
    }

    public void OpenMark()
    {
        mark.SetActive(true);
        mark.transform.localScale = Vector3.one;
        // From() makes the tween run from scale 0 up to the scale of one set just above,
        // overshooting slightly on the way.
        mark.transform.DOScale(0, 0.3f).SetEase(Ease.OutBack).From();
    }

    public void CloseMark()
    {
        mark.transform.localScale = Vector3.one;
        // The object is deactivated only when the shrink completes, so it stays visible for the
        // whole tween.
        mark.transform.DOScale(0, 0.3f).SetEase(Ease.InBack)
                                               .OnComplete(() =>
                                               {
                                                   mark.SetActive(false);
                                               });
    }

    public void ShowShield()
    {
        shield.SetActive(true);
        shield.transform.localScale = Vector3.zero;
        // The shown shield size is half scale; HideShield starts its shrink from the same 0.5.
        shield.transform.DOScale(Vector3.one * 0.5f, 0.3f);
    }

    public void HideShield()
    {
        shield.transform.localScale = Vector3.one * 0.5f;
        shield.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
        {
            shield.SetActive(false);
        });
    }

    /// <summary>
    /// Waits out the rest of the 20 minutes; CheckShearWool starts it only when less than 1200 s
    /// have passed, so the wait is positive.
    /// </summary>
    IEnumerator StartShearTime(float elapsedSeconds)
    {
        yield return new WaitForSeconds(60 * 20 - elapsedSeconds);
        shearTip.SetActive(true);
    }

    public void GetWoolBtnClick()
    {
        AudioManager.PlayBtnClick();
        // The tip hides and the 20-minute timer restarts right away, before the reply arrives and
        // whatever it says.
        shearTip.SetActive(false);
        MessageManager.Instance().SendMessage(MessageType.SHEAR_PASTURE,
                                delegate (int code, List<JsonObject> list)
                                {
                                    if (code == 200)
                                    {
                                        // Gains are the server totals minus the local totals, read
                                        // before GameInfo is overwritten; list[0] holds the wool
                                        // count, list[2] the experience and list[3] the new shear
                                        // time.
                                        int woolCount = System.Convert.ToInt32(list[0]["count"]) - GameInfo.Instance().Wool;
                                        int exp = System.Convert.ToInt32(list[2]["exp"]) - GameInfo.Instance().Exp;

                                        int preWool = GameInfo.Instance().Wool;
                                        int preExp = GameInfo.Instance().Exp;
                                        GameInfo.Instance().Wool = System.Convert.ToInt32(list[0]["count"]);
                                        GameInfo.Instance().Exp = System.Convert.ToInt32(list[2]["exp"]);
                                        GameInfo.Instance().lastShearTime = list[3]["shearTime"].ToString();
                                        // Unchanged totals mean nothing was collected, so an error
                                        // popup is shown in place of the shear animation and award
                                        // text.
                                        if (preWool == Convert.ToInt32(list[0]["count"]) && preExp == Convert.ToInt32(list[2]["exp"]))
                                        {
                                            CommonPageManager.ShowErrorMessage("没有羊毛可以收！", 1, null);
                                        }
                                        else
                                        {
											GameInfo.Instance().PlayShearAnim();
                                            //飘字
                                            CommonPageManager.ShowAwardMessage(woolCount, exp, 0, 0, 0, 0, 0, 1f);
                                        }
                                    }
                                },
                                new string[] { GameInfo.Instance().myPasture.Id.ToString() });
        StartCoroutine(StartTimer());
    }

    IEnumerator StartTimer()
    {
        yield return new WaitForSeconds(60 * 20);
        shearTip.SetActive(true);
    }

    public float TimeSpanSeconds(string time, DateTime now)//此方法用于计算两时间间隔的差，单位秒。
    {
        // Positive when time lies before now; DateTime.Parse throws on a string it cannot read.
        DateTime dateTime = DateTime.Parse(time);
        return (float)now.Subtract(dateTime).TotalSeconds;
    }
    #endregion
}
